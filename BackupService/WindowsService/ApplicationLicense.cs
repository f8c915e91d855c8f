/*
 * Loads this computer's license once, in the static constructor, and answers license questions by
 * delegating to LicenseCore.LicenseStore. The constructor looks for a file named after the
 * computer ID, first in the current directory and then in the shared server data folder; if
 * neither file exists, nothing is loaded. IsValidLicenseAvailable maps the store's answers onto
 * Invalid, Valid, Trial or TrialAboutToExpire.
 */
namespace PriroRo.Organizer.Server.WindowsService
{
    using System;
    using System.IO;
    using System.Runtime.CompilerServices;

    public static class ApplicationLicense
    {
        private static string licenseFile;

        static ApplicationLicense()
        {
            // The first candidate is a relative path, so it resolves against the process's current
            // working directory.
            licenseFile = "license" + LicenseCore.LicenseStore.GetComputerId() + ".edoxls";

            if (File.Exists(licenseFile))
            {
                LicenseCore.LicenseStore.LoadLicense(File.ReadAllBytes(licenseFile));
            }
            else
            {
                // The fallback name in the data folder has no "license" prefix, unlike the first
                // candidate.
                licenseFile = DataPath + Path.DirectorySeparatorChar + LicenseCore.LicenseStore.GetComputerId() + ".edoxls";
                if (File.Exists(licenseFile))
                {
                    LicenseCore.LicenseStore.LoadLicense(File.ReadAllBytes(licenseFile));
                }
            }
        }

        public static string DataPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "priroRo Organizer v2", "Server");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static LicenseValidity IsValidLicenseAvailable()
        {
            if (LicenseCore.LicenseStore.IsLicenseValid())
            {
                bool isTrial = LicenseCore.LicenseStore.IsTrial();
                if (isTrial)
                {
                    int trialDays = LicenseCore.LicenseStore.GetTrialDays();
                    int daysUsed = LicenseCore.LicenseStore.GetDaysUsed();
                    // A trial with fewer than 15 days left is flagged. For example, 30 trial days
                    // with 16 used leaves 14 and gives TrialAboutToExpire, while 15 used leaves 15
                    // and stays Trial.
                    if (trialDays - daysUsed < 15)
                    {
                        return LicenseValidity.TrialAboutToExpire;
                    }

                    return LicenseValidity.Trial;
                }
                else
                {
                    return LicenseValidity.Valid;
                }
            }
            else
            {
                return LicenseValidity.Invalid;
            }
        }

        /// <summary>
        /// The backup service passes this ID to the password decryption, which ties the stored
        /// password to this machine's ID.
        /// </summary>
        public static string ComputerIdentificationNumber
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return LicenseCore.LicenseStore.GetComputerId();
            }
        }
    }
}
