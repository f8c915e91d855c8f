// Stand-in for the licence library (LicenseCore.LicenseStore and the LicenseProviders.LicenseStub
// provider), which is not in the tree and not served. It never finds a valid licence: the store
// reports no licence and no trial, and the provider refuses every type it is asked to validate.
// Only the computer id is real: a stable id of this machine.
using System;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Text;

namespace LicenseCore
{
    public static class LicenseStore
    {
        public static string GetComputerId()
        {
            using (var sha1 = SHA1.Create())
                return BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName))).Replace("-", "").Substring(0, 16);
        }

        /// <summary>
        /// No licence format is known here, so nothing is loaded.
        /// </summary>
        public static void LoadLicense(byte[] license) { }

        public static bool IsLicenseValid() { return false; }
        public static bool IsTrial() { return false; }
        public static int GetTrialDays() { return 0; }
        public static int GetDaysUsed() { return 0; }
    }
}

namespace LicenseProviders
{
    public class LicenseStub : LicenseProvider
    {
        public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            if (allowExceptions)
                throw new LicenseException(type, instance, "No valid licence is available for " + type.FullName + ".");
            return null;
        }
    }
}
