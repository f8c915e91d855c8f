// Stand-in for AppLim.NET (InApplication, AppLimLicenseProvider), the licence library of the
// enterprise admin program, which is not served. It reads no licence format, so no licence is ever
// valid and no trial runs; the provider refuses every validation. The hardware id is this machine's.
using System;
using System.Collections;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Text;

namespace AppLim.NET
{
    public static class InApplication
    {
        public static string HardwareID
        {
            get
            {
                using (var sha1 = SHA1.Create())
                    return BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName))).Replace("-", "").Substring(0, 16);
            }
        }

        /// <summary>
        /// The licence file's bytes; kept, but no format is known to read them.
        /// </summary>
        public static byte[] LicenseContent { get; set; }

        public static bool IsLicenseValid() { return false; }
        public static bool IsTrial() { return false; }
        public static int EvaluationTimeTotal { get { return 0; } }
        public static int EvaluationTimeConsumed { get { return 0; } }
        public static Hashtable LicenseInfo { get; } = new Hashtable();
    }

    public class AppLimLicenseProvider : LicenseProvider
    {
        public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            if (allowExceptions)
                throw new LicenseException(type, instance, "No valid licence is available for " + type.FullName + ".");
            return null;
        }
    }
}
