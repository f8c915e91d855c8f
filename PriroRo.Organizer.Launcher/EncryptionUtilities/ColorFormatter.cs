/*
 * Builds hardware-bound keys and checks them against the current machine, alongside small color
 * and icon helpers. To build a key, one of three fingerprint composers yields a string that is
 * hashed two ways. The formatted hash bytes are concatenated and cut to five dash-style groups of
 * four characters. ValidateKey strips a key back to its groups and compares the first four groups
 * with two-byte codes from machine identifiers. LoadHardwareIds gathers those codes once into the
 * static fields expectedPrefix, expectedBlock3, hardwareIds and diskIds. GetCachedKey memoizes one
 * key variant in CachedKey, and the static constructor sets all of this shared state.
 */
using System;
using System.Drawing;
using System.Management;
using System.Runtime.CompilerServices;
using System.Text;
using StringTable = TextResources.StringTable;

namespace EncryptionUtilities
{
    internal sealed partial class ConfigLoader
    {
        internal partial class ColorFormatter
        {
            /// <summary>
            /// Key text starts with the formatted bytes of HashHelper's result followed by those of
            /// ComputeSha256Hash, so only the leading 20 characters count. Whether bytes from the
            /// second hash appear depends on how many characters each formatted byte takes. The
            /// combined text must reach 20 characters, or Substring throws.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static string CreateProductKey(bool a, bool b, bool c, bool d)
            {
                // The fingerprint string is hashed twice, and the same input feeds both hashes.
                string s = ComposeFingerprintA(a, b, c, d);
                byte[] k1 = ComputeSha256Hash(s);
                // HashHelper is re-initialized before every ComputeHash call in this class, so
                // each hash starts from fresh state.
                HashHelper.Initialize();
                byte[] k2 = HashHelper.ComputeHash(s);
                // The variable s is reused as the output buffer; the fingerprint is no longer
                // needed after hashing.
                s = "";
                for (int i = 0; i < k2.Length; i++)
                {
                    // Every byte is formatted with the same table format string, so the per-byte
                    // width is uniform across both hashes.
                    s += k2[i].ToString(StringTable.GetString(40178));
                }
                for (int j = 0; j < k1.Length; j++)
                {
                    s += k1[j].ToString(StringTable.GetString(40178));
                }
                // Keeps characters 0–19, which the next line splits at offsets 0, 4, 8, 12 and 16.
                s = s.Substring(0, 20);
                // Joins five four-character blocks with the table separator; for example,
                // "ABCDEFGHIJKLMNOPQRST" becomes ABCD, EFGH, IJKL, MNOP and QRST with the
                // separator between each. ValidateKey removes this same separator before checking
                // blocks.
                s = s.Substring(0, 4) + StringTable.GetString(37038) + s.Substring(4, 4) + StringTable.GetString(37038) + s.Substring(8, 4) + StringTable.GetString(37038) + s.Substring(12, 4) + StringTable.GetString(37038) + s.Substring(16, 4);
                return s;
            }

            /// <summary>
            /// Identical to CreateProductKey except that the fingerprint comes from
            /// ComposeFingerprintB.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static string CreateTrialKey(bool a, bool b, bool c, bool d)
            {
                string s = ComposeFingerprintB(a, b, c, d);
                byte[] k1 = ComputeSha256Hash(s);
                HashHelper.Initialize();
                byte[] k2 = HashHelper.ComputeHash(s);
                s = "";
                for (int i = 0; i < k2.Length; i++)
                {
                    s += k2[i].ToString(StringTable.GetString(40178));
                }
                for (int j = 0; j < k1.Length; j++)
                {
                    s += k1[j].ToString(StringTable.GetString(40178));
                }
                s = s.Substring(0, 20);
                s = s.Substring(0, 4) + StringTable.GetString(37038) + s.Substring(4, 4) + StringTable.GetString(37038) + s.Substring(8, 4) + StringTable.GetString(37038) + s.Substring(12, 4) + StringTable.GetString(37038) + s.Substring(16, 4);
                return s;
            }

            /// <summary>
            /// Identical to CreateProductKey except that the fingerprint comes from
            /// ComposeFingerprintC.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static string CreateLicenseKey(bool a, bool b, bool c, bool d)
            {
                string s = ComposeFingerprintC(a, b, c, d);
                byte[] k1 = ComputeSha256Hash(s);
                HashHelper.Initialize();
                byte[] k2 = HashHelper.ComputeHash(s);
                s = "";
                for (int i = 0; i < k2.Length; i++)
                {
                    s += k2[i].ToString(StringTable.GetString(40178));
                }
                for (int j = 0; j < k1.Length; j++)
                {
                    s += k1[j].ToString(StringTable.GetString(40178));
                }
                s = s.Substring(0, 20);
                s = s.Substring(0, 4) + StringTable.GetString(37038) + s.Substring(4, 4) + StringTable.GetString(37038) + s.Substring(8, 4) + StringTable.GetString(37038) + s.Substring(12, 4) + StringTable.GetString(37038) + s.Substring(16, 4);
                return s;
            }

            /// <summary>
            /// Thin wrapper that passes all four flags unchanged to ComputeHashedFingerprintA;
            /// BuildProKey and BuildEnterpriseKey do the same with variants B and C.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static string BuildStandardKey(bool a, bool b, bool c, bool d)
            {
                return ComputeHashedFingerprintA(a, b, c, d);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static string BuildProKey(bool a, bool b, bool c, bool d)
            {
                return ComputeHashedFingerprintB(a, b, c, d);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static string BuildEnterpriseKey(bool a, bool b, bool c, bool d)
            {
                return ComputeHashedFingerprintC(a, b, c, d);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private ColorFormatter()
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static string ColorToString(Color color)
            {
                // Concatenates R, G and B with no separator, each formatted by the same table
                // format string. ColorFromString can read the result back only if that format
                // yields exactly three characters per channel.
                return color.R.ToString(StringTable.GetString(40790)) + color.G.ToString(StringTable.GetString(40790)) + color.B.ToString(StringTable.GetString(40790));
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static Color ColorFromString(string value)
            {
                // Reads three fixed three-character fields at offsets 0, 3 and 6, so the input
                // needs at least nine characters. Each field is parsed as a decimal byte, and
                // Convert.ToByte throws for text outside 0–255 or non-numeric text. For example,
                // "255128000" yields R=255, G=128, B=0, with alpha left at the FromArgb default.
                return Color.FromArgb(Convert.ToByte(value.Substring(0, 3)), Convert.ToByte(value.Substring(3, 3)),
                                      Convert.ToByte(value.Substring(6, 3)));
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static void DrawIconAtOrigin(Icon oIcon, Graphics graphics)
            {
                // Draws at the top-left corner of the target Graphics at the icon's own size.
                graphics.DrawIcon(oIcon, 0, 0);
            }

            /// <summary>
            /// Each flag enables one of four independent block checks; with all flags false, any
            /// non-null key of sixteen or more characters after cleanup passes. The flag names do
            /// not decide what is compared: the blocks are compared against expectedPrefix,
            /// hardwareIds, expectedBlock3 and diskIds in that order.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool ValidateKey(string value, bool checkProcessor, bool checkMainBoard, bool checkHDDModel, bool checkMAC
            )
            {
                if (value == null)
                {
                    return false;
                }
                // Normalizing makes the check case-insensitive and separator-free, so a grouped
                // key and its bare twenty-character form compare the same way.
                string v = value.ToUpper().Replace(StringTable.GetString(37038), "").Trim();
                // Four four-character blocks need sixteen characters, which keeps the Substring
                // calls below in range; a fifth block, if present, is never examined.
                if (v.Length < 16)
                {
                    return false;
                }
                // Identifiers must be loaded before comparing; repeated calls are cheap because
                // LoadHardwareIds returns at once after its first run.
                LoadHardwareIds();
                // The first block must equal the single code derived from ReadProcessorId.
                if (checkProcessor && v.Substring(0, 4) != expectedPrefix)
                {
                    return false;
                }
                // The second block only needs to match any one code in hardwareIds, so a machine
                // with several qualifying identifiers accepts several values here.
                if (checkMainBoard && !hardwareIds.Contains(v.Substring(4, 4)))
                {
                    return false;
                }
                // The third block must equal the single code derived from ReadDiskModel.
                if (checkHDDModel && v.Substring(8, 4) != expectedBlock3)
                {
                    return false;
                }
                // The fourth block is accepted if it appears anywhere in diskIds.
                if (checkMAC && !diskIds.Contains(v.Substring(12, 4)))
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Every identifier goes through the same reduction: its UTF-16 bytes pass through
            /// StringTable.ProcessBytes, and bytes 3 and 11 of the result are formatted and
            /// uppercased into one short code. The processed array therefore needs at least twelve
            /// bytes, or indexing throws.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static void LoadHardwareIds()
            {
                // Runs only once per process, and the list contents and expected codes persist for
                // later validations.
                if (hardwareIdsLoaded)
                {
                    return;
                }
                // The flag is set before any reading, so if a later step throws, subsequent calls
                // still return early with whatever was gathered so far.
                hardwareIdsLoaded = true;
                // The processor and disk-model codes are read outside any try block, so a failure
                // here propagates to the caller and leaves the later lists empty.
                byte[] btProcessor = StringTable.ProcessBytes(Encoding.Unicode.GetBytes(ReadProcessorId()));
                expectedPrefix = btProcessor[3].ToString(StringTable.GetString(40178));
                expectedPrefix += btProcessor[11].ToString(StringTable.GetString(40178));
                expectedPrefix = expectedPrefix.ToUpper();
                byte[] btHDDModel = StringTable.ProcessBytes(Encoding.Unicode.GetBytes(ReadDiskModel()));
                expectedBlock3 = btHDDModel[3].ToString(StringTable.GetString(40178));
                expectedBlock3 += btHDDModel[11].ToString(StringTable.GetString(40178));
                expectedBlock3 = expectedBlock3.ToUpper();
                // Each group of sources sits in its own try block, so an unavailable source is
                // silently skipped without stopping the others.
                try
                {
                    string deviceId = DeviceInfo.GetIdentifier();
                    // Only a twelve-character identifier that differs from one table value
                    // contributes a code; the same rule is applied to the management instances
                    // below.
                    if (deviceId != null && deviceId.Length == 12 && deviceId != StringTable.GetString(40868))
                    {
                        byte[] btDevice = StringTable.ProcessBytes(Encoding.Unicode.GetBytes(deviceId));
                        string strDevice = btDevice[3].ToString(StringTable.GetString(40178));
                        strDevice += btDevice[11].ToString(StringTable.GetString(40178));
                        strDevice = strDevice.ToUpper();
                        // Lists are de-duplicated before adding, because two sources can reduce to
                        // the same code.
                        if (!hardwareIds.Contains(strDevice))
                        {
                            hardwareIds.Add(strDevice);
                        }
                    }
                }
                catch
                {
                }
                try
                {
                    // Each instance's property is uppercased and stripped of a table substring
                    // before the length check, and a failure on one instance only skips that
                    // instance.
                    ManagementClass mc = new ManagementClass(StringTable.GetString(40674));
                    ManagementObjectCollection moc = mc.GetInstances();
                    foreach (ManagementObject mo in moc)
                    {
                        try
                        {
                            if (mo[StringTable.GetString(40766)] != null)
                            {
                                string s = mo[StringTable.GetString(40766)].ToString().ToUpper().Replace(StringTable.GetString(11452), "");
                                if (s.Length == 12 && s != StringTable.GetString(40868))
                                {
                                    byte[] bt = StringTable.ProcessBytes(Encoding.Unicode.GetBytes(s));
                                    string items = bt[3].ToString(StringTable.GetString(40178));
                                    items += bt[11].ToString(StringTable.GetString(40178));
                                    items = items.ToUpper();
                                    if (!hardwareIds.Contains(items))
                                    {
                                        hardwareIds.Add(items);
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                }
                // The reads in this block share one try, so an exception from ReadNetworkAddress
                // also skips the storage, board and query-based codes that follow.
                try
                {
                    byte[] btMAC = StringTable.ProcessBytes(Encoding.Unicode.GetBytes(ReadNetworkAddress()));
                    string strMAC = btMAC[3].ToString(StringTable.GetString(40178));
                    strMAC += btMAC[11].ToString(StringTable.GetString(40178));
                    strMAC = strMAC.ToUpper();
                    if (!diskIds.Contains(strMAC))
                    {
                        diskIds.Add(strMAC);
                    }
                    byte[] btHDDSN = StringTable.ProcessBytes(Encoding.Unicode.GetBytes(ReadStorageDeviceIdB()));
                    string strHDDSN = btHDDSN[3].ToString(StringTable.GetString(40178));
                    strHDDSN += btHDDSN[11].ToString(StringTable.GetString(40178));
                    strHDDSN = strHDDSN.ToUpper();
                    if (!diskIds.Contains(strHDDSN))
                    {
                        diskIds.Add(strHDDSN);
                    }
                    byte[] btBoardSerial = StringTable.ProcessBytes(Encoding.Unicode.GetBytes(ReadBoardSerialNumber()));
                    string strBoardSerial = btBoardSerial[3].ToString(StringTable.GetString(40178));
                    strBoardSerial += btBoardSerial[11].ToString(StringTable.GetString(40178));
                    strBoardSerial = strBoardSerial.ToUpper();
                    if (!diskIds.Contains(strBoardSerial))
                    {
                        diskIds.Add(strBoardSerial);
                    }
                    // Only the two query loops are nested in a further try, so a failed query
                    // cannot discard codes already added above.
                    try
                    {
                        ManagementObjectSearcher ethernet_Searcher = new ManagementObjectSearcher(StringTable.GetString(40374));
                        foreach (ManagementObject share in ethernet_Searcher.Get())
                        {
                            // An adapter is considered only when two properties are present and
                            // one of them differs from two excluded table values.
                            if ((share[StringTable.GetString(40436)] != null) && (share[StringTable.GetString(40322)] != null) && (share[StringTable.GetString(40322)].ToString() != StringTable.GetString(40352)) && (share[StringTable.GetString(40322)].ToString() != StringTable.GetString(40362)))
                            {
                                // The code is taken from property 40490 only when property 40278
                                // is absent or differs from the table value; an adapter with the
                                // matching value is skipped.
                                bool bSkipEthernet = true;

                                if ((share[StringTable.GetString(40278)] != null) && (share[StringTable.GetString(40278)].ToString() == StringTable.GetString(40456)))
                                {
                                    bSkipEthernet = false;
                                }

                                if (bSkipEthernet && (share[StringTable.GetString(40490)] != null))
                                {
                                    object objEthernet = share[StringTable.GetString(40490)];

                                    // Values that are empty after trimming, or whose first
                                    // untrimmed character is 0x1F, are ignored.
                                    if (objEthernet != null
                                        && objEthernet.ToString().Trim() != string.Empty
                                        && objEthernet.ToString()[0] != Convert.ToChar(0x1F))

                                    {
                                        string strEthernet = objEthernet.ToString().Trim();

                                        if (strEthernet.Length > 0)
                                        {
                                            byte[] btEthernet = StringTable.ProcessBytes(Encoding.Unicode.GetBytes(strEthernet));
                                            strEthernet = btEthernet[3].ToString(StringTable.GetString(40178));
                                            strEthernet += btEthernet[11].ToString(StringTable.GetString(40178));
                                            strEthernet = strEthernet.ToUpper();
                                            if (!diskIds.Contains(strEthernet))
                                            {
                                                diskIds.Add(strEthernet);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // The searcher variable is reused for a second query, whose results are
                        // filtered in the same way before a table substring is removed.
                        ethernet_Searcher = new ManagementObjectSearcher(StringTable.GetString(40518));
                        ManagementObjectCollection mocBIOS = ethernet_Searcher.Get();
                        foreach (ManagementObject share in mocBIOS)
                        {
                            if (share[StringTable.GetString(40490)] != null)
                            {
                                object objBIOSID = share[StringTable.GetString(40490)];
                                if (objBIOSID != null
                                        && objBIOSID.ToString() != string.Empty
                                        && objBIOSID.ToString()[0] != Convert.ToChar(0x1F))
                                {
                                    // Removing the substring can leave nothing, and the length
                                    // test below then skips that value.
                                    string strBIOS = objBIOSID.ToString().Trim().Replace(StringTable.GetString(3090), "");
                                    if (strBIOS.Length > 0)
                                    {
                                        byte[] btBIOSID = StringTable.ProcessBytes(Encoding.Unicode.GetBytes(strBIOS));
                                        strBIOS = btBIOSID[3].ToString(StringTable.GetString(40178));
                                        strBIOS += btBIOSID[11].ToString(StringTable.GetString(40178));
                                        strBIOS = strBIOS.ToUpper();
                                        if (!diskIds.Contains(strBIOS))
                                        {
                                            diskIds.Add(strBIOS);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                catch { }
            }

            /// <summary>
            /// Produces the same output as CreateProductKey(true, true, true, false) but keeps the
            /// first result in CachedKey for later calls.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static string GetCachedKey()
            {
                // A non-empty cached value, including the fallback set on failure, is returned
                // without recomputing.
                if (CachedKey.Length > 0)
                {
                    return CachedKey;
                }
                try
                {
                    string str2 = ComposeFingerprintA(true, true, true, false);
                    byte[] buffer = ComputeSha256Hash(str2);
                    HashHelper.Initialize();
                    byte[] buffer8 = HashHelper.ComputeHash(str2);
                    str2 = "";
                    int index = 0;
                    while (index < buffer8.Length)
                    {
                        str2 = str2 + buffer8[index].ToString(StringTable.GetString(40178));
                        index++;
                    }
                    index = 0;
                    while (index < buffer.Length)
                    {
                        str2 = str2 + buffer[index].ToString(StringTable.GetString(40178));
                        index++;
                    }
                    str2 = str2.Substring(0, 20);
                    str2 = str2.Substring(0, 4) + StringTable.GetString(37038) + str2.Substring(4, 4) + StringTable.GetString(37038) + str2.Substring(8, 4) + StringTable.GetString(37038) + str2.Substring(12, 4) + StringTable.GetString(37038) + str2.Substring(16, 4);
                    CachedKey = str2;

                }
                catch
                {
                    // Any exception during composing or hashing stores a fixed table value
                    // instead, and that value is then returned on later calls.
                    CachedKey = StringTable.GetString(40896);
                }
                return CachedKey;
            }

            /// <summary>
            /// Starts with an empty cache, checks switched on except AllowLegacy, and empty
            /// expected codes and lists; hardwareIdsLoaded being false makes the first ValidateKey
            /// call gather identifiers.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            static ColorFormatter()
            {
                CachedKey = "";
                EnableChecks = true;
                EnableSerialCheck = true;
                EnableNetworkCheck = true;
                AllowLegacy = false;
                expectedPrefix = "";
                expectedBlock3 = "";
                hardwareIds = new System.Collections.ArrayList();
                diskIds = new System.Collections.ArrayList();
                hardwareIdsLoaded = false;
            }
        }
    }
}
