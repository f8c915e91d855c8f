/*
 * Reads machine identifiers through WMI, using class names, queries and property keys that all
 * come from StringTable.GetString2, and caches each value in static fields shared by the partial
 * class. Most getters follow one pattern: check a loaded flag, query on first use, swallow
 * exceptions with an empty-string fallback, then set the flag so the query is not repeated.
 * GetCombinedId and GetFullId join the cached system values with a separator.
 * CollectHardwareRecords copies a few properties from the first instance of three classes into a
 * HardwareRecordSet. The public helpers turn bytes into digit strings and pack a date into four
 * bytes, which DecodeDate reads back through DecryptStream.
 */
using System;
using System.Collections;
using System.IO;
using System.Management;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using AppResources;

namespace HardwareInfo
{
    internal sealed partial class HardwareIdentity
    {
        #region Static Resources

        #region ReadPrimarySerial
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ReadPrimarySerial()
        {
            // The flag is set before any query runs. A failing or empty lookup is therefore
            // attempted only once per process, and later calls return whatever cachedText03 holds.
            if (cachedTextLoaded03)
                return cachedText03;
            cachedTextLoaded03 = true;
            try
            {
                // Collects property 1256 of each eligible object from the first query that has no
                // usable 1310 value of its own. The second query below resolves these names.
                ArrayList al = new ArrayList();
                ManagementObjectSearcher mos = new ManagementObjectSearcher(StringTable.GetString2(1194));

                foreach (ManagementObject mo in mos.Get())
                {
                    // An object qualifies only when property 1256 is present and property 1142 is
                    // present and equal to neither of the two excluded table values.
                    if (mo[StringTable.GetString2(1256)] != null && mo[StringTable.GetString2(1142)] != null && mo[StringTable.GetString2(1142)].ToString() != StringTable.GetString2(1172) && mo[StringTable.GetString2(1142)].ToString() != StringTable.GetString2(1182))
                    {
                        bool acceptable = true;
                        // Objects whose property 1098 equals entry 1276 are skipped entirely. They
                        // neither return a value nor add a name to the list.
                        if (mo[StringTable.GetString2(1098)] != null && mo[StringTable.GetString2(1098)].ToString() == StringTable.GetString2(1276))
                        {
                            acceptable = false;
                        }
                        if (!acceptable) continue;

                        object oTmp;
                        if (mo[StringTable.GetString2(1310)] != null)
                        {
                            oTmp = mo[StringTable.GetString2(1310)];
                            // The value must be non-blank after trimming and must not start with
                            // the control character of code 31. Otherwise the object's 1256 name
                            // is queued for the second lookup instead.
                            if (oTmp != null && oTmp.ToString().Trim() != String.Empty && oTmp.ToString()[0] != Convert.ToChar(31))
                            {
                                cachedText03 = oTmp.ToString().Trim();
                                return cachedText03;
                            }
                        }

                        al.Add(mo[StringTable.GetString2(1256)].ToString());
                    }
                }

                // Second pass: objects from query 1338 are matched to the collected names by their
                // property 1408. The first collected name whose match has a usable 1310 value
                // wins, so list order sets priority.
                mos = new ManagementObjectSearcher(StringTable.GetString2(1338));
                ManagementObjectCollection moc = mos.Get();
                foreach (string s in al)
                {
                    foreach (ManagementObject mo1 in moc)
                    {
                        if (mo1[StringTable.GetString2(1408)] != null)
                        {
                            string caption = mo1[StringTable.GetString2(1408)].ToString();
                            if (caption == s && mo1[StringTable.GetString2(1310)] != null)
                            {
                                object oTmp = mo1[StringTable.GetString2(1310)];
                                // Unlike the first pass, this test does not trim before checking
                                // for emptiness.
                                if (oTmp != null && oTmp.ToString() != String.Empty && oTmp.ToString()[0] != Convert.ToChar(31))
                                {
                                    // The result is trimmed, and every occurrence of table entry
                                    // 412 is removed before caching.
                                    cachedText03 = oTmp.ToString().Trim().Replace(StringTable.GetString2(412), "");
                                    return cachedText03;
                                }
                                // Only the first object whose caption matches is examined for a
                                // name. If its value is unusable, the search moves on to the next
                                // collected name.
                                break;
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any exception in either query caches an empty string. If no object matches at
                // all, the method returns "" but leaves the cache unassigned.
                cachedText03 = "";
            }
            return "";
        }
        #endregion
        #region C_und_D_ID
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string C_und_D_ID()
        {
            // Computed once. The result of KeyProvider.UYZ997UDZo is kept, and if that call
            // throws, the fixed table entry 1418 is cached instead.
            if (!cachedTextLoaded04)
            {
                cachedTextLoaded04 = true;
                try
                {
                    cachedText04 = KeyProvider.UYZ997UDZo();
                }
                catch
                {
                    cachedText04 = StringTable.GetString2(1418);
                }
            }

            return cachedText04;
        }
        #endregion
        #region GetAdapterSerial
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetAdapterSerial()
        {
            // Same two-step lookup as ReadPrimarySerial, but without the 1098 exclusion or the
            // direct 1310 check in the first pass. The result is only trimmed, with no entry-412
            // removal.
            if (adapterSerialLoaded)
                return adapterSerialCache;
            adapterSerialLoaded = true;
            try
            {
                ArrayList al = new ArrayList();
                // Every object passing the 1256/1142 filter is queued by its 1256 name. The value
                // is resolved only through query 1338 below.
                ManagementObjectSearcher mos = new ManagementObjectSearcher(StringTable.GetString2(1194));

                foreach (ManagementObject mo in mos.Get())
                {
                    if (mo[StringTable.GetString2(1256)] != null && mo[StringTable.GetString2(1142)] != null && mo[StringTable.GetString2(1142)].ToString() != StringTable.GetString2(1172) && mo[StringTable.GetString2(1142)].ToString() != StringTable.GetString2(1182))
                    {
                        al.Add(mo[StringTable.GetString2(1256)].ToString());
                    }
                }

                mos = new ManagementObjectSearcher(StringTable.GetString2(1338));
                ManagementObjectCollection moc = mos.Get();
                foreach (string s in al)
                {
                    foreach (ManagementObject mo1 in moc)
                    {
                        if (mo1[StringTable.GetString2(1408)] != null)
                        {
                            string caption = mo1[StringTable.GetString2(1408)].ToString();
                            if (caption == s && mo1[StringTable.GetString2(1310)] != null)
                            {
                                object oTmp = mo1[StringTable.GetString2(1310)];
                                if (oTmp != null && oTmp.ToString() != String.Empty && oTmp.ToString()[0] != Convert.ToChar(31))
                                {
                                    adapterSerialCache = oTmp.ToString().Trim();
                                    return adapterSerialCache;
                                }
                                // A matching caption with an unusable value ends the search for
                                // that name, and the next name is tried.
                                break;
                            }
                        }
                    }
                }
            }
            catch
            {
                // A thrown exception caches an empty string. Finding no match returns "" without
                // touching the cache.
                adapterSerialCache = "";
            }
            return "";
        }
        #endregion
        #region GetBiosSerial
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetBiosSerial()
        {
            if (!biosSerialLoaded)
            {
                try
                {
                    string s = string.Empty;
                    // Enumerates every instance of class 898 and takes property 966 from the first
                    // instance where it is non-empty.
                    ManagementClass hd_model = new ManagementClass(StringTable.GetString2(898));
                    ManagementObjectCollection v = hd_model.GetInstances();
                    foreach (ManagementObject queryObj in v)
                    {
                        if (s == string.Empty)
                        {
                            try
                            {
                                // A missing property or a null Value throws here. The inner catch
                                // swallows it so the loop simply tries the next instance.
                                s = queryObj.Properties[StringTable.GetString2(966)].Value.ToString();
                                if (s.Length == 0)
                                    s = string.Empty;
                                else
                                    break;
                            }
                            catch { }
                        }
                    }
                    // Runs only if enumeration itself did not throw. Otherwise the cache keeps its
                    // previous value, while the loaded flag below is still set.
                    biosSerialCache = s;
                }
                catch
                {

                }
                // Set outside the try so that a failed query is never retried.
                biosSerialLoaded = true;
            }

            if (biosSerialCache == String.Empty)
                biosSerialCache = "";

            return biosSerialCache;
        }
        #endregion
        #region GetBaseboardSerial
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetBaseboardSerial()
        {
            if (!baseboardSerialLoaded)
            {
                // s is declared outside the try, so the cache below is always assigned. It holds
                // the empty string when no instance yields a value or the enumeration throws.
                string s = string.Empty;
                try
                {
                    if (s == string.Empty)
                    {
                        ManagementClass hd_model = new ManagementClass(StringTable.GetString2(1452));
                        ManagementObjectCollection v = hd_model.GetInstances();
                        foreach (ManagementObject queryObj in v)
                        {
                            if (s == string.Empty)
                            {
                                try
                                {
                                    // Reads property 1310 of each instance of class 1452.
                                    // Instances where this throws or yields an empty string are
                                    // skipped.
                                    string getVal = queryObj.Properties[StringTable.GetString2(1310)].Value.ToString();
                                    s = getVal;
                                    if (s.Length == 0)
                                        s = string.Empty;
                                    else
                                        break;
                                }
                                catch { }
                            }
                        }
                    }
                }
                catch
                {

                }
                baseboardSerialCache = s;
                baseboardSerialLoaded = true;
            }

            if (baseboardSerialCache == String.Empty)
                baseboardSerialCache = "";

            return baseboardSerialCache;
        }
        #endregion
        #region GetMacAddress
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetMacAddress()
        {
            if (!cachedTextLoaded08)
            {
                try
                {
                    string s = string.Empty;
                    // Scans class 1494 for the first instance whose boolean property 1564 is true
                    // and whose property 1586 is present.
                    ManagementClass hd_model = new ManagementClass(StringTable.GetString2(1494));
                    ManagementObjectCollection v = hd_model.GetInstances();
                    foreach (ManagementObject queryObj in v)
                    {
                        // The loop stops once a non-empty value is found. A value that becomes
                        // empty after the replace lets the scan continue.
                        if (s != string.Empty)
                            break;
                        try
                        {
                            // The (bool) cast throws if property 1564 is not a boolean. The
                            // per-instance catch turns that into a skip.
                            if (queryObj[StringTable.GetString2(1564)] != null && (bool)queryObj[StringTable.GetString2(1564)] && queryObj[StringTable.GetString2(1586)] != null)
                            {
                                s = queryObj[StringTable.GetString2(1586)].ToString();
                                // Removes every occurrence of table entry 1610 from the value.
                                s = s.Replace(StringTable.GetString2(1610), "");
                            }
                        }
                        catch
                        {

                        }
                    }
                    cachedText08 = s;
                }
                catch
                {

                }
                cachedTextLoaded08 = true;
            }

            if (cachedText08 == String.Empty)
                cachedText08 = "";

            return cachedText08;
        }
        #endregion
        #region FirstDiskDriveSerial
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string FirstDiskDriveSerial()
        {
            if (!cachedTextLoaded09)
            {
                try
                {
                    // Prefers the value from ADYq9ywEnut5TlrTkm.Dra4ejr7qW. The class 1494 scan
                    // runs only when that value has length zero. An exception from the call skips
                    // both and leaves the cache as it was.
                    string s = ADYq9ywEnut5TlrTkm.Dra4ejr7qW();
                    if (s.Length == 0)
                    {
                        s = string.Empty;
                        ManagementClass hd_model = new ManagementClass(StringTable.GetString2(1494));
                        ManagementObjectCollection v = hd_model.GetInstances();
                        foreach (ManagementObject queryObj in v)
                        {
                            if (s == string.Empty)
                            {
                                try
                                {
                                    // Same filter as GetMacAddress, with an extra check that the
                                    // value is non-empty before use.
                                    if (queryObj[StringTable.GetString2(1564)] != null && (bool)queryObj[StringTable.GetString2(1564)] && queryObj[StringTable.GetString2(1586)] != null && queryObj[StringTable.GetString2(1586)].ToString().Length > 0)
                                    {
                                        // Unlike GetMacAddress, the value is upper-cased before
                                        // table entry 1610 is removed.
                                        s = queryObj[StringTable.GetString2(1586)].ToString().ToUpper();
                                        s = s.Replace(StringTable.GetString2(1610), "");
                                    }
                                }
                                catch
                                {

                                }
                            }
                        }
                    }
                    cachedText09 = s;
                }
                catch
                {

                }
                cachedTextLoaded09 = true;
            }

            if (cachedText09 == String.Empty)
                cachedText09 = "";

            return cachedText09;
        }

        #endregion
        #region GetCombinedId
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetCombinedId()
        {
            if (!cachedTextLoaded10)
            {
                try
                {
                    // Joins the UUID and the name with separator entry 992. Both parts come from
                    // their own caches, so repeated calls do not query WMI again. If the UUID read
                    // "abc" and the name "pc", the result would be "abc", then the separator, then
                    // "pc".
                    cachedText10 = GetSystemUuid() + StringTable.GetString2(992) + GetSystemName();
                }
                catch
                {

                }
                cachedTextLoaded10 = true;
            }

            if (cachedText10 == String.Empty)
                cachedText10 = "";

            return cachedText10;
        }
        #endregion
        #region GetFullId
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetFullId()
        {
            if (!cachedTextLoaded11)
            {
                try
                {
                    // Same as GetCombinedId, with a second separator and the system serial
                    // appended. The three parts share their caches with GetCombinedId.
                    cachedText11 = GetSystemUuid() + StringTable.GetString2(992) + GetSystemName() + StringTable.GetString2(992) + GetSystemSerial();
                }
                catch
                {

                }
                cachedTextLoaded11 = true;
            }

            if (cachedText11 == String.Empty)
                cachedText11 = "";

            return cachedText11;
        }
        #endregion
        #region GetSystemUuid
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetSystemUuid()
        {
            if (!cachedTextLoaded12)
            {
                // ReadSystemUuid catches all exceptions itself, so this call always returns a
                // string and the flag is always set.
                cachedText12 = ReadSystemUuid();
                cachedTextLoaded12 = true;
            }

            return cachedText12;
        }
        #endregion
        #region ReadSystemUuid
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ReadSystemUuid()
        {
            string s;
            try
            {
                s = string.Empty;
                // Reads property 1616 from the first instance of class 850 that has a non-empty
                // value. ReadSystemName and ReadSystemSerial read the same class with other keys,
                // each with its own query.
                ManagementClass hd_model = new ManagementClass(StringTable.GetString2(850));
                ManagementObjectCollection v = hd_model.GetInstances();
                foreach (ManagementObject queryObj in v)
                {
                    try
                    {
                        // The s == string.Empty test is redundant with the break below but keeps
                        // later instances from overwriting a found value.
                        if (queryObj.Properties[StringTable.GetString2(1616)] != null && queryObj.Properties[StringTable.GetString2(1616)].Value != null && s == string.Empty)
                        {
                            s = queryObj.Properties[StringTable.GetString2(1616)].Value.ToString();
                            if (s.Length == 0)
                                s = string.Empty;
                            else
                                break;
                        }
                    }
                    catch
                    {

                    }
                }
                if (s == string.Empty)
                    s = "";
                return s;
            }
            catch
            {
                // Any failure creating or enumerating the class yields an empty string rather than
                // an exception.
                return "";
            }
        }
        #endregion
        #region GetSystemName
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetSystemName()
        {
            if (!cachedTextLoaded13)
            {
                // ReadSystemName never throws, so the cache is filled on the first call.
                cachedText13 = ReadSystemName();
                cachedTextLoaded13 = true;
            }
            return cachedText13;
        }
        #endregion
        #region ReadSystemName
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ReadSystemName()
        {
            string sUniqueid;
            ManagementClass mngmtClass;
            ManagementObjectCollection mbsList;
            try
            {
                sUniqueid = string.Empty;
                mngmtClass = new ManagementClass(StringTable.GetString2(850));
                mbsList = mngmtClass.GetInstances();
                foreach (ManagementObject mo in mbsList)
                {
                    try
                    {
                        // Property 766 of class 850 is read the same way as the UUID: first
                        // non-empty value wins, and per-instance exceptions are ignored.
                        if (sUniqueid == string.Empty && mo.Properties[StringTable.GetString2(766)] != null && mo.Properties[StringTable.GetString2(766)].Value != null)
                        {
                            sUniqueid = mo.Properties[StringTable.GetString2(766)].Value.ToString();
                            if (sUniqueid.Length == 0)
                                sUniqueid = string.Empty;
                            else
                                break;
                        }
                    }
                    catch
                    {
                    }
                }
                if (sUniqueid == string.Empty)
                    sUniqueid = "";

                return sUniqueid;
            }
            catch
            {
                return "";
            }
        }
        #endregion
        #region GetSystemSerial
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetSystemSerial()
        {
            if (!cachedTextLoaded14)
            {
                // ReadSystemSerial catches all exceptions, so the flag is set on the first call.
                cachedText14 = ReadSystemSerial();
                cachedTextLoaded14 = true;
            }
            return cachedText14;
        }
        #endregion
        #region ReadSystemSerial
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ReadSystemSerial()
        {
            string s;
            try
            {
                s = string.Empty;
                ManagementClass hd_model = new ManagementClass(StringTable.GetString2(850));
                ManagementObjectCollection v = hd_model.GetInstances();
                foreach (ManagementObject queryObj in v)
                {
                    try
                    {
                        // Reads property 1310 of class 850, taking the first instance with a
                        // non-empty value.
                        if (s == string.Empty && queryObj.Properties[StringTable.GetString2(1310)] != null && queryObj.Properties[StringTable.GetString2(1310)].Value != null)
                        {
                            s = queryObj.Properties[StringTable.GetString2(1310)].Value.ToString();
                            if (s.Length == 0)
                                s = string.Empty;
                            else
                                break;
                        }
                    }
                    catch
                    {

                    }
                }
                if (s == string.Empty)
                    s = "";
                return s;
            }
            catch
            {
                return "";
            }
        }
        #endregion
        #endregion

        #region Public Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static HardwareRecordSet CollectHardwareRecords()
        {
            // Fills the set from three independent try blocks. A failure in one class leaves the
            // records from the others intact.
            HardwareRecordSet gsi = new HardwareRecordSet();
            ManagementObjectCollection mbsList = null;
            ManagementClass mbs = null;
            HardwareRecord vA;
            try
            {
                // First block: class 730 yields one record labelled with entry 754, holding
                // properties 766, 794 and 812.
                mbs = new ManagementClass(StringTable.GetString2(730));
                mbsList = mbs.GetInstances();
                foreach (ManagementObject mo in mbsList)
                {
                    vA = new HardwareRecord(StringTable.GetString2(754));
                    // A null property value is stored as an empty string, so the record always has
                    // all three keys. An unknown property name throws instead, and the whole
                    // record is dropped.
                    if (mo.Properties[StringTable.GetString2(766)].Value != null)
                        vA.g5gLpcsurs(StringTable.GetString2(766), mo.Properties[StringTable.GetString2(766)].Value.ToString(), "");
                    else
                        vA.g5gLpcsurs(StringTable.GetString2(766), "", "");
                    if (mo.Properties[StringTable.GetString2(794)].Value != null)
                        vA.g5gLpcsurs(StringTable.GetString2(794), mo.Properties[StringTable.GetString2(794)].Value.ToString(), "");
                    else
                        vA.g5gLpcsurs(StringTable.GetString2(794), "", "");
                    if (mo.Properties[StringTable.GetString2(812)].Value != null)
                        vA.g5gLpcsurs(StringTable.GetString2(812), mo.Properties[StringTable.GetString2(812)].Value.ToString(), "");
                    else
                        vA.g5gLpcsurs(StringTable.GetString2(812), "", "");
                    // The record is added through gsi.nPk9z5Td18().is7LS2Kli2. The break then
                    // limits each class to its first instance.
                    gsi.nPk9z5Td18().is7LS2Kli2(vA);
                    break;
                }
            }
            catch
            {
            }
            try
            {
                // Second block: class 850, the class also read by the ReadSystem methods, yields a
                // record labelled 884 with property 766 only.
                mbs = new ManagementClass(StringTable.GetString2(850));
                mbsList = mbs.GetInstances();
                foreach (ManagementObject mo in mbsList)
                {
                    vA = new HardwareRecord(StringTable.GetString2(884));
                    if (mo.Properties[StringTable.GetString2(766)].Value != null)
                        vA.g5gLpcsurs(StringTable.GetString2(766), mo.Properties[StringTable.GetString2(766)].Value.ToString(), "");
                    else
                        vA.g5gLpcsurs(StringTable.GetString2(766), "", "");
                    gsi.nPk9z5Td18().is7LS2Kli2(vA);
                    break;
                }
            }
            catch
            {
            }
            try
            {
                // Third block: class 898, the class GetBiosSerial reads, yields a record labelled
                // 932 with properties 766, 954 and 966.
                mbs = new ManagementClass(StringTable.GetString2(898));
                mbsList = mbs.GetInstances();
                foreach (ManagementObject mo in mbsList)
                {
                    vA = new HardwareRecord(StringTable.GetString2(932));
                    if (mo.Properties[StringTable.GetString2(766)].Value != null)
                        vA.g5gLpcsurs(StringTable.GetString2(766), mo.Properties[StringTable.GetString2(766)].Value.ToString(), "");
                    else
                        vA.g5gLpcsurs(StringTable.GetString2(766), "", "");
                    if (mo.Properties[StringTable.GetString2(954)].Value != null)
                        vA.g5gLpcsurs(StringTable.GetString2(954), mo.Properties[StringTable.GetString2(954)].Value.ToString(), "");
                    else
                        vA.g5gLpcsurs(StringTable.GetString2(954), "", "");
                    if (mo.Properties[StringTable.GetString2(966)].Value != null)
                        vA.g5gLpcsurs(StringTable.GetString2(966), mo.Properties[StringTable.GetString2(966)].Value.ToString(), "");
                    else
                        vA.g5gLpcsurs(StringTable.GetString2(966), "", "");
                    gsi.nPk9z5Td18().is7LS2Kli2(vA);
                    break;
                }
            }
            catch
            {
            }

            return gsi;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ToHexString()
        {
            // Takes the bytes from CollectSystemInventory on this instance and formats each one
            // with table format 1634, concatenating the results in order.
            byte[] EncryptedBytes = CollectSystemInventory();

            string Result = "";

            for (int i = 0; i < EncryptedBytes.Length; i++)
            {
                // Repeated string concatenation allocates a new string per byte. The output length
                // is the byte count times the width the format produces.
                Result += EncryptedBytes[i].ToString(StringTable.GetString2(1634));
            }

            return Result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string EncodeDate(DateTime date)
        {
            // Packs the date into four bytes: the first two and next two characters of the year
            // formatted with entry 1642, then the month and the day. If the formatted year is
            // "2024", the bytes are 20, 24, month and day; for 15 July that gives 20, 24, 7, 15.
            // Fewer than four year characters makes Substring throw.
            return Ei33uOp0gV(new byte[] { Convert.ToByte(date.Year.ToString(StringTable.GetString2(1642)).Substring(0, 2)), Convert.ToByte(date.Year.ToString(StringTable.GetString2(1642)).Substring(2, 2)), Convert.ToByte(date.Month), Convert.ToByte(date.Day) });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DateTime DecodeDate(string text)
        {
            // The text is read as three-character decimal groups, one byte each. Trailing
            // characters beyond a multiple of three are ignored, so "020024007015" gives bytes 20,
            // 24, 7, 15. A group that is not a number or is above 255 makes Convert.ToByte throw.
            byte[] Dece = new byte[text.Length / 3];
            int i = 0;
            for (i = 0; i < text.Length / 3; i++)
            {
                Dece[i] = Convert.ToByte(text.Substring(i * 3, 3));
            }

            MemoryStream memoryStream = new MemoryStream();
            memoryStream.Write(Dece, 0, Dece.Length);
            memoryStream.Position = 0;

            // DecryptStream is an instance method, so a throwaway instance is created just to call
            // it on the buffered bytes.
            HardwareIdentity identity = new HardwareIdentity();
            Dece = identity.DecryptStream(memoryStream, true);
            // The first two decrypted bytes are formatted with entry 1650 and joined into the
            // year. Byte 2 is the month and byte 3 the day. Fewer than four bytes, or an invalid
            // month or day, throws.
            DateTime result = new DateTime(Convert.ToInt32(Dece[0].ToString(StringTable.GetString2(1650)) + Dece[1].ToString(StringTable.GetString2(1650))), Dece[2], Dece[3]);

            return result;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string BytesToDigitString(byte[] EncryptedBytes)
        {
            // Same per-byte formatting as ToHexString, applied to the caller's array. A null array
            // throws on the Length check.
            string Result = "";

            for (int i = 0; i < EncryptedBytes.Length; i++)
            {
                Result += EncryptedBytes[i].ToString(StringTable.GetString2(1634));
            }

            return Result;
        }
        #endregion
    }
}
