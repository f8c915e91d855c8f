using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PriroRo.Pdf.Converter.Code
{
    /// <summary>
    /// The converter's licence: the file "&lt;computer id&gt;.licx" in the settings folder, which the
    /// online activation writes. No licence format is in the tree to read it, so no licence is ever
    /// valid.
    /// </summary>
    public static class ApplicationLicense
    {
        private static byte[] licenseContent;

        static ApplicationLicense()
        {
            ReloadLicense();
        }

        /// <summary>
        /// A stable id of this computer.
        /// </summary>
        public static string ComputerIdentificationNumber
        {
            get
            {
                using (var sha1 = SHA1.Create())
                    return BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName))).Replace("-", "").Substring(0, 16);
            }
        }

        public static string ProductName
        {
            get { return "priroRo PDF Converter"; }
        }

        public static void ReloadLicense()
        {
            var licensePath = Path.Combine(new PortableSettingsProvider().GetAppSettingsPath(), ComputerIdentificationNumber + ".licx");
            licenseContent = File.Exists(licensePath) ? File.ReadAllBytes(licensePath) : null;
        }

        public static LicenseValidity IsValidLicenseAvailable()
        {
            return LicenseValidity.Invalid;
        }
    }
}
