using System;
using System.IO;
using System.Management;
using System.Security.Cryptography;

namespace EncryptionUtilities
{

    internal sealed partial class ConfigLoader
    {
        // Fields
        string primaryKey;
        string primaryIv;
        string secondaryKey;
        string secondaryIv;
        static string cachedString01 = null;
        static bool cachedString01Set = false;
        static string cachedString02 = null;
        static bool cachedString02Set = false;
        static string boardSerialCache = null;
        static bool boardSerialRead = false;
        static string cachedString04 = null;
        static bool cachedString04Set = false;
        static string cachedString05 = null;
        static bool cachedString05Set = false;
        static string cachedString06 = null;
        static bool cachedString06Set = false;
        static string cachedString07 = null;
        static bool cachedString07Set = false;
        static string cachedString08 = null;
        static bool cachedString08Set = false;
        static string cachedString09 = null;
        static bool cachedString09Set = false;
        static string cachedString10 = null;
        static bool cachedString10Set = false;
        static string cachedString11 = null;
        static bool cachedString11Set = false;
        static string cachedString12 = null;
        static bool cachedString12Set = false;
        static string cachedString13 = null;
        static bool cachedString13Set = false;
        static string cachedString14 = null;
        static bool cachedString14Set = false;

        public ConfigLoader()
        {
            this.primaryKey = "";
            this.primaryIv = "";
            this.secondaryKey = "";
            this.secondaryIv = "";
            this.primaryKey = TextResources.StringTable.GetString(39682);
            this.secondaryKey = TextResources.StringTable.GetString(39750);
            this.primaryIv = TextResources.StringTable.GetString(39786);
            this.secondaryIv = TextResources.StringTable.GetString(39854);

        }

        public byte[] EncryptFileContents(string pathRead, bool Key)
        {
            FileStream fsRead = new FileStream(pathRead, FileMode.Open, FileAccess.Read, FileShare.Read);
            byte[] bytBytes = new byte[fsRead.Length];
            fsRead.Read(bytBytes, 0, bytBytes.Length);
            MemoryStream ms = new MemoryStream();
            ms.Write(bytBytes, 0, bytBytes.Length);
            fsRead.Close();
            return this.EncryptStream(ms, Key);
        }

        public void SaveEncryptedText(string data, string pathWrite)
        {
            byte[] baData;
            baData = System.Text.Encoding.Unicode.GetBytes(data);
            MemoryStream ms = new MemoryStream();
            ms.Write(baData, 0, baData.Length);
            byte[] baDataCrypted = this.EncryptStream(ms, true);
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(pathWrite));
            FileStream fs = new FileStream(pathWrite, System.IO.FileMode.Create, FileAccess.ReadWrite);
            fs.Write(baDataCrypted, 0, baDataCrypted.Length);
            fs.Close();
        }

        public string LoadEncryptedText(string path)
        {
            FileStream fs = new FileStream(path, System.IO.FileMode.Open, FileAccess.Read);
            byte[] baDataCrypted = new byte[fs.Length];
            fs.Read(baDataCrypted, 0, baDataCrypted.Length);
            fs.Close();
            MemoryStream ms = new MemoryStream();
            ms.Write(baDataCrypted, 0, baDataCrypted.Length);
            byte[] data = this.DecryptStream(ms, true);
            return System.Text.Encoding.Unicode.GetString(data, 0, data.Length);
        }



        public byte[] EncryptFileWithKey(string pathRead, byte[] baKeySslCert)
        {

            FileStream fsRead = new FileStream(pathRead, FileMode.Open, FileAccess.Read, FileShare.Read);
            byte[] bytBytes = new byte[fsRead.Length];
            fsRead.Read(bytBytes, 0, bytBytes.Length);
            fsRead.Close();
            return this.EncryptBytesWithKey(bytBytes, baKeySslCert);
        }

        public byte[] EncryptStream(MemoryStream ms, bool keyDocument)
        {
            int i = 0;
            try
            {
                string strKey;
                string strIV;

                strKey = this.primaryKey;
                strIV = this.secondaryKey;
                if (keyDocument)
                {
                    strKey = this.primaryIv;
                    strIV = this.secondaryIv;
                }
                byte[] baKey = new byte[strKey.Length];
                for (int j = 0; j < strKey.Length; j++)
                {
                    baKey[j] = Convert.ToByte(strKey[j]);
                }
                byte[] baIV = new byte[strIV.Length];
                for (int j = 0; j < strIV.Length; j++)
                {
                    baIV[j] = Convert.ToByte(strIV[j]);
                }
                SymmetricAlgorithm symAlgo = TextResources.StringTable.CreateCipher();
                symAlgo.Mode = System.Security.Cryptography.CipherMode.CBC;
                ICryptoTransform ctRfc2898DeriveBytes = symAlgo.CreateEncryptor(baKey, baIV);
                MemoryStream msTemp = new MemoryStream();
                CryptoStream csTemp = new CryptoStream(msTemp, ctRfc2898DeriveBytes, CryptoStreamMode.Write);
                byte[] data = ms.ToArray();
                csTemp.Write(data, 0, data.Length);
                csTemp.FlushFinalBlock();
                byte[] baResult = msTemp.ToArray();
                msTemp.Close();
                csTemp.Close();

                return baResult;
            }
            catch (Exception ex)
            {

                try
                {
                    System.Windows.Forms.MessageBox.Show(TextResources.StringTable.GetString(39890) + i.ToString() + TextResources.StringTable.GetString(3090) + ex.ToString());

                }
                catch
                {

                }
            }

            return new byte[1];

        }



        public byte[] EncryptBytesWithIv(byte[] data, byte[] passwordCert, byte[] passwordSalt)
        {
            int i = 0;
            try
            {


                byte[] baKey = passwordCert;
                byte[] baIV = passwordSalt;

                SymmetricAlgorithm symAlgo = TextResources.StringTable.CreateCipher();
                symAlgo.Mode = System.Security.Cryptography.CipherMode.CBC;
                ICryptoTransform ctRfc2898DeriveBytes = symAlgo.CreateEncryptor(baIV, baKey);
                MemoryStream msTemp = new MemoryStream();
                CryptoStream csTemp = new CryptoStream(msTemp, ctRfc2898DeriveBytes, CryptoStreamMode.Write);
                byte[] baData = data;
                csTemp.Write(baData, 0, baData.Length);
                csTemp.FlushFinalBlock();
                byte[] baResult = msTemp.ToArray();
                msTemp.Close();
                csTemp.Close();

                return baResult;
            }
            catch (Exception ex)
            {

                try
                {
                    System.Windows.Forms.MessageBox.Show(TextResources.StringTable.GetString(39890) + i.ToString() + TextResources.StringTable.GetString(3090) + ex.ToString());

                }
                catch
                {

                }
            }

            return new byte[1];

        }




        public byte[] EncryptBytes(byte[] data, bool keyDocument)
        {
            int i = 0;
            try
            {
                string strKey;
                string strIV;

                strKey = this.primaryKey;
                strIV = this.secondaryKey;
                if (keyDocument)
                {
                    strKey = this.primaryIv;
                    strIV = this.secondaryIv;
                }
                byte[] baKey = new byte[strKey.Length];
                for (int j = 0; j < strKey.Length; j++)
                {
                    baKey[j] = Convert.ToByte(strKey[j]);
                }
                byte[] baIV = new byte[strIV.Length];
                for (int j = 0; j < strIV.Length; j++)
                {
                    baIV[j] = Convert.ToByte(strIV[j]);
                }
                SymmetricAlgorithm symAlgo = TextResources.StringTable.CreateCipher();
                symAlgo.Mode = System.Security.Cryptography.CipherMode.CBC;
                ICryptoTransform ctRfc2898DeriveBytes = symAlgo.CreateEncryptor(baKey, baIV);
                MemoryStream msTemp = new MemoryStream();
                CryptoStream csTemp = new CryptoStream(msTemp, ctRfc2898DeriveBytes, CryptoStreamMode.Write);
                byte[] baData = data;
                csTemp.Write(baData, 0, baData.Length);
                csTemp.FlushFinalBlock();
                byte[] baResult = msTemp.ToArray();
                msTemp.Close();
                csTemp.Close();

                return baResult;
            }
            catch (Exception ex)
            {

                try
                {
                    System.Windows.Forms.MessageBox.Show(TextResources.StringTable.GetString(39890) + i.ToString() + TextResources.StringTable.GetString(3090) + ex.ToString());

                }
                catch
                {

                }
            }

            return new byte[1];

        }

        public byte[] EncryptStreamWithKey(MemoryStream ms, byte[] passwordSalt, bool keyDocument)
        {
            int i = 0;
            try
            {
                string strIV;
                strIV = this.secondaryKey;
                if (keyDocument)
                {
                    strIV = this.secondaryIv;
                }

                byte[] baKey = passwordSalt;
                byte[] baIV = new byte[strIV.Length];
                for (int j = 0; j < strIV.Length; j++)
                {
                    baIV[j] = Convert.ToByte(strIV[j]);
                }
                SymmetricAlgorithm symAlgo = TextResources.StringTable.CreateCipher();
                symAlgo.Mode = System.Security.Cryptography.CipherMode.CBC;
                ICryptoTransform ctRfc2898DeriveBytes = symAlgo.CreateEncryptor(baKey, baIV);
                MemoryStream msTemp = new MemoryStream();
                CryptoStream csTemp = new CryptoStream(msTemp, ctRfc2898DeriveBytes, CryptoStreamMode.Write);
                byte[] data = ms.ToArray();
                csTemp.Write(data, 0, data.Length);
                csTemp.FlushFinalBlock();
                byte[] baResult = msTemp.ToArray();
                msTemp.Close();
                csTemp.Close();

                return baResult;
            }
            catch (Exception ex)
            {

                try
                {
                    System.Windows.Forms.MessageBox.Show(TextResources.StringTable.GetString(39890) + i.ToString() + TextResources.StringTable.GetString(3090) + ex.ToString());

                }
                catch
                {

                }
            }

            return new byte[1];

        }

        public byte[] DecryptFileContents(string pathRead, bool keyDocument)
        {
            FileStream fsRead = new FileStream(pathRead, FileMode.Open, FileAccess.Read, FileShare.Read);
            byte[] bytBytes = new byte[fsRead.Length];
            fsRead.Read(bytBytes, 0, bytBytes.Length);
            MemoryStream ms = new MemoryStream();
            ms.Write(bytBytes, 0, bytBytes.Length);
            fsRead.Close();
            return this.DecryptStream(ms, keyDocument);
        }

        public byte[] DecryptStream(MemoryStream ms, bool keyDocument)
        {
            try
            {
                string strKey;
                string strIV;

                strKey = this.primaryKey;
                strIV = this.secondaryKey;
                if (keyDocument)
                {
                    strKey = this.primaryIv;
                    strIV = this.secondaryIv;
                }

                byte[] baKey = new byte[strKey.Length];
                for (int i = 0; i < strKey.Length; i++)
                {
                    baKey[i] = Convert.ToByte(strKey[i]);
                }
                byte[] baIV = new byte[strIV.Length];
                for (int i = 0; i < strIV.Length; i++)
                {
                    baIV[i] = Convert.ToByte(strIV[i]);
                }
                SymmetricAlgorithm symAlgo = TextResources.StringTable.CreateCipher();
                symAlgo.Mode = System.Security.Cryptography.CipherMode.CBC;
                ICryptoTransform ctRfc2898DeriveBytes = symAlgo.CreateDecryptor(baKey, baIV);
                MemoryStream msTemp = new MemoryStream();
                CryptoStream csTemp = new CryptoStream(msTemp, ctRfc2898DeriveBytes, CryptoStreamMode.Write);
                byte[] data = ms.ToArray();
                csTemp.Write(data, 0, data.Length);
                csTemp.FlushFinalBlock();
                byte[] baResult = msTemp.ToArray();
                msTemp.Close();
                csTemp.Close();

                return baResult;
            }
            catch
            {

            }
            return new byte[1];
        }

        public byte[] DecryptStreamWithKey(MemoryStream ms, byte[] passwordSalt, bool keyDocument)
        {
            try
            {
                string strIV;




                strIV = this.secondaryKey;
                if (keyDocument)
                {
                    strIV = this.secondaryIv;
                }

                byte[] baKey = passwordSalt;
                byte[] baIV = new byte[strIV.Length];
                for (int i = 0; i < strIV.Length; i++)
                {
                    baIV[i] = Convert.ToByte(strIV[i]);
                }
                SymmetricAlgorithm symAlgo = TextResources.StringTable.CreateCipher();
                symAlgo.Mode = System.Security.Cryptography.CipherMode.CBC;
                ICryptoTransform ctRfc2898DeriveBytes = symAlgo.CreateDecryptor(baKey, baIV);
                MemoryStream msTemp = new MemoryStream();
                CryptoStream csTemp = new CryptoStream(msTemp, ctRfc2898DeriveBytes, CryptoStreamMode.Write);
                byte[] data = ms.ToArray();
                csTemp.Write(data, 0, data.Length);
                csTemp.FlushFinalBlock();
                byte[] baResult = msTemp.ToArray();
                msTemp.Close();
                csTemp.Close();

                return baResult;
            }
            catch
            {

            }
            return new byte[1];
        }


        public byte[] EncryptBytesWithKey(byte[] data, byte[] passwordSalt)
        {
            try
            {
                string strIV;


                strIV = this.secondaryKey;

                byte[] baKey = passwordSalt;
                byte[] baIV = new byte[strIV.Length];
                for (int i = 0; i < strIV.Length; i++)
                {
                    baIV[i] = Convert.ToByte(strIV[i]);
                }
                SymmetricAlgorithm symAlgo = TextResources.StringTable.CreateCipher();
                symAlgo.Mode = System.Security.Cryptography.CipherMode.CBC;
                ICryptoTransform ctRfc2898DeriveBytes = symAlgo.CreateEncryptor(baKey, baIV);
                MemoryStream msTemp = new MemoryStream();
                CryptoStream csTemp = new CryptoStream(msTemp, ctRfc2898DeriveBytes, CryptoStreamMode.Write);
                byte[] baData = data;
                csTemp.Write(baData, 0, baData.Length);
                csTemp.FlushFinalBlock();
                byte[] baResult = msTemp.ToArray();
                msTemp.Close();
                csTemp.Close();

                return baResult;
            }
            catch
            {

            }
            return new byte[1];
        }


        public byte[] DecryptStreamWithFixedIv(MemoryStream ms, byte[] passwordSalt)
        {
            try
            {
                string strIV;


                strIV = this.secondaryKey;

                byte[] baKey = passwordSalt;
                byte[] baIV = new byte[strIV.Length];
                for (int i = 0; i < strIV.Length; i++)
                {
                    baIV[i] = Convert.ToByte(strIV[i]);
                }
                SymmetricAlgorithm symAlgo = TextResources.StringTable.CreateCipher();
                symAlgo.Mode = System.Security.Cryptography.CipherMode.CBC;
                ICryptoTransform ctRfc2898DeriveBytes = symAlgo.CreateDecryptor(baKey, baIV);
                MemoryStream msTemp = new MemoryStream();
                CryptoStream csTemp = new CryptoStream(msTemp, ctRfc2898DeriveBytes, CryptoStreamMode.Write);
                byte[] data = ms.ToArray();
                csTemp.Write(data, 0, data.Length);
                csTemp.FlushFinalBlock();
                byte[] baResult = msTemp.ToArray();
                msTemp.Close();
                csTemp.Close();

                return baResult;
            }
            catch
            {

            }
            return new byte[1];
        }

        public MemoryStream DecryptStreamOrNull(MemoryStream ms, bool keyDocument)
        {
            try
            {
                string strKey;
                string strIV;




                strKey = this.primaryKey;
                strIV = this.secondaryKey;
                if (keyDocument)
                {
                    strKey = this.primaryIv;
                    strIV = this.secondaryIv;
                }

                byte[] baKey = new byte[strKey.Length];
                for (int i = 0; i < strKey.Length; i++)
                {
                    baKey[i] = Convert.ToByte(strKey[i]);
                }
                byte[] baIV = new byte[strIV.Length];
                for (int i = 0; i < strIV.Length; i++)
                {
                    baIV[i] = Convert.ToByte(strIV[i]);
                }
                SymmetricAlgorithm symAlgo = TextResources.StringTable.CreateCipher();
                symAlgo.Mode = System.Security.Cryptography.CipherMode.CBC;
                ICryptoTransform ctRfc2898DeriveBytes = symAlgo.CreateDecryptor(baKey, baIV);
                MemoryStream msTemp = new MemoryStream();
                CryptoStream csTemp = new CryptoStream(msTemp, ctRfc2898DeriveBytes, CryptoStreamMode.Write);
                byte[] data = ms.ToArray();
                csTemp.Write(data, 0, data.Length);
                csTemp.FlushFinalBlock();





                msTemp.Close();
                csTemp.Close();

                return msTemp;
            }
            catch
            {

            }
            return null;
        }





        public byte[] CollectSystemInfo()
        {
            ConfigLoader.ConfigHost fileCollector2 = new
            ConfigLoader.ConfigHost();

            ManagementClass classBIOS = new ManagementClass(TextResources.StringTable.GetString(39928));
            ManagementObjectCollection instancesBIOS = classBIOS.GetInstances();
            foreach (ManagementObject instanceBIOS in instancesBIOS)
            {

                ConfigLoader.ConfigSection
                    fileBIOS = new
                    ConfigLoader.ConfigSection(TextResources.StringTable.GetString(39952));
                if (instanceBIOS.Properties[TextResources.StringTable.GetString(39964)].Value != null)
                {
                    fileBIOS.AddValue(TextResources.StringTable.GetString(39964), instanceBIOS.Properties[TextResources.StringTable.GetString(39964)].Value.ToString(), "");
                }
                else
                {
                    fileBIOS.AddValue(TextResources.StringTable.GetString(39964), "", "");
                }
                if (instanceBIOS.Properties[TextResources.StringTable.GetString(39992)].Value != null)
                {
                    fileBIOS.AddValue(TextResources.StringTable.GetString(39992), instanceBIOS.Properties[TextResources.StringTable.GetString(39992)].Value.ToString(), "");
                }
                else
                {
                    fileBIOS.AddValue(TextResources.StringTable.GetString(39992), "", "");
                }
                if (instanceBIOS.Properties[TextResources.StringTable.GetString(40010)].Value != null)
                {
                    fileBIOS.AddValue(TextResources.StringTable.GetString(40010), instanceBIOS.Properties[TextResources.StringTable.GetString(40010)].Value.ToString(), "");
                }
                else
                {
                    fileBIOS.AddValue(TextResources.StringTable.GetString(40010), "", "");
                }

                fileCollector2.GetSections().AddSection(fileBIOS);

                break;
            }
            classBIOS = new ManagementClass(TextResources.StringTable.GetString(40048));
            instancesBIOS = classBIOS.GetInstances();
            foreach (ManagementObject instanceBIOS in instancesBIOS)
            {

                ConfigLoader.ConfigSection
                    fileBIOS = new
                    ConfigLoader.ConfigSection(TextResources.StringTable.GetString(40082));
                if (instanceBIOS.Properties[TextResources.StringTable.GetString(39964)].Value != null)
                {
                    fileBIOS.AddValue(TextResources.StringTable.GetString(39964), instanceBIOS.Properties[TextResources.StringTable.GetString(39964)].Value.ToString(), "");
                }
                else
                {
                    fileBIOS.AddValue(TextResources.StringTable.GetString(39964), "", "");
                }


                fileCollector2.GetSections().AddSection(fileBIOS);

                break;
            }
            classBIOS = new ManagementClass(TextResources.StringTable.GetString(40096));
            instancesBIOS = classBIOS.GetInstances();
            foreach (ManagementObject instanceBIOS in instancesBIOS)
            {

                ConfigLoader.ConfigSection
                    fileBIOS = new
                    ConfigLoader.ConfigSection(TextResources.StringTable.GetString(40130));
                if (instanceBIOS.Properties[TextResources.StringTable.GetString(39964)].Value != null)
                {
                    fileBIOS.AddValue(TextResources.StringTable.GetString(39964), instanceBIOS.Properties[TextResources.StringTable.GetString(39964)].Value.ToString(), "");
                }
                else
                {
                    fileBIOS.AddValue(TextResources.StringTable.GetString(39964), "", "");
                }
                if (instanceBIOS.Properties[TextResources.StringTable.GetString(18812)].Value != null)
                {
                    fileBIOS.AddValue(TextResources.StringTable.GetString(18812), instanceBIOS.Properties[TextResources.StringTable.GetString(18812)].Value.ToString(), "");
                }
                else
                {
                    fileBIOS.AddValue(TextResources.StringTable.GetString(18812), "", "");
                }
                if (instanceBIOS.Properties[TextResources.StringTable.GetString(40152)].Value != null)
                {
                    fileBIOS.AddValue(TextResources.StringTable.GetString(40152), instanceBIOS.Properties[TextResources.StringTable.GetString(40152)].Value.ToString(), "");
                }
                else
                {
                    fileBIOS.AddValue(TextResources.StringTable.GetString(40152), "", "");
                }

                fileCollector2.GetSections().AddSection(fileBIOS);

                break;
            }
            MemoryStream ms = new MemoryStream();
            using (StreamWriter sw = new StreamWriter(ms))
            {
               
                fileCollector2.WriteTo(sw);
                return ms.ToArray();
            }
        }

        public static string ComputeSha256Hex(string filename)
        {
            byte[] bytes = System.Text.Encoding.Unicode.GetBytes(filename);
            HashAlgorithm alg = null;

            try
            {

                alg = new SHA256CryptoServiceProvider();

            }
            catch
            {
                alg = SHA256.Create();
            }

            byte[] inArray = alg.ComputeHash(bytes);
            return ToHexString(inArray);
        }

        public static byte[] ComputeSha256Hash(string filename)
        {
            byte[] bytes = System.Text.Encoding.Unicode.GetBytes(filename);
            HashAlgorithm alg = null;

            try
            {

                alg = new SHA256CryptoServiceProvider();

            }
            catch
            {
                alg = SHA256.Create();
            }

            return alg.ComputeHash(bytes);

        }

        public static byte[] ComputeReversedSha256Hash(string filename)
        {


            byte[] bytes = System.Text.Encoding.Unicode.GetBytes(filename);
            System.Array.Reverse(bytes);
            HashAlgorithm alg = null;

            try
            {

                alg = new SHA256CryptoServiceProvider();

            }
            catch
            {
                alg = SHA256.Create();
            }

            return alg.ComputeHash(bytes);

        }

        public static string ComputeSha256Base64(string filename)
        {





            byte[] bytes = System.Text.Encoding.Unicode.GetBytes(filename);
            HashAlgorithm alg = null;

            try
            {

                alg = new SHA256CryptoServiceProvider();

            }
            catch
            {
                alg = SHA256.Create();
            }

            byte[] inArray = alg.ComputeHash(bytes);
            return Convert.ToBase64String(inArray);
        }

        public static void SaveSystemInfo(string path)
        {

            ConfigLoader.ConfigHost fileCollector2 = CreateSystemInfoHost();
            byte[] res = ConfigLoader.LicenseState.SerializeDocument(fileCollector2);
            FileStream fs = new FileStream(path, System.IO.FileMode.Create, FileAccess.ReadWrite);
            fs.Write(res, 0, res.Length);
            fs.Close();
        }



    }
}
