/*
 * Loads a license file once, when the class is first used, and then reports whether the machine
 * holds a full license, a trial license or none. The static constructor tries two locations in
 * turn. Both file names are the computer id plus the same lookup suffix. IsValidLicenseAvailable
 * reads only what LicenseCore holds, so if neither file existed it reports Invalid.
 */
using System;
using System.IO;

namespace PriroRo.Organizer.Server.WindowsService
{
    public static class ApplicationLicense
    {
        private static string licenseFile;

        static ApplicationLicense()
        {
            #region License File
            // The first candidate path starts with a lookup string rather than DataPath. If that
            // file exists it is loaded and the second location is never checked.
            licenseFile = StringResources.StringLookup.GetString(66) + LicenseCore.LicenseData.GetComputerId() + StringResources.StringLookup.GetString(76);
            if (File.Exists(licenseFile))
            {
                LicenseCore.LicenseData.LoadLicense(System.IO.File.ReadAllBytes(licenseFile));
                return;
            }

            // Fallback location: the same file name under DataPath. If this file is missing too,
            // nothing is loaded.
            licenseFile = DataPath + Path.DirectorySeparatorChar + LicenseCore.LicenseData.GetComputerId() + StringResources.StringLookup.GetString(76);
            if (File.Exists(licenseFile))
            {
                LicenseCore.LicenseData.LoadLicense(System.IO.File.ReadAllBytes(licenseFile));
            }
            #endregion
        }

        public static string ComputerIdentificationNumber
        {
            get { return LicenseCore.LicenseData.GetComputerId(); }
        }


        public static string DataPath
        {
            get
            {
                return Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), StringResources.StringLookup.GetString(0), StringResources.StringLookup.GetString(20));
            }
        }


        /// <summary>
        /// A trial is judged by days left, as expiry day minus today. With expiry 120 and today 110
        /// the difference is 10, which is under 15, so the result is TrialAboutToExpire; at exactly
        /// 15 it is Trial. An expired trial gives a negative difference and also returns
        /// TrialAboutToExpire.
        /// </summary>
        public static LicenseValidity IsValidLicenseAvailable()
        {
            if (LicenseCore.LicenseData.IsLicensed())
            {
                bool IsValidTrialLicense = LicenseCore.LicenseData.IsTrial();
                if (IsValidTrialLicense)
                {
                    int ExpiryDate = LicenseCore.LicenseData.GetExpiryDate();
                    int Today = LicenseCore.LicenseData.GetToday();

                    int DifferenceInDays = ExpiryDate - Today;
                    if (DifferenceInDays < 15)
                        return LicenseValidity.TrialAboutToExpire;

                    return LicenseValidity.Trial;
                }

                return LicenseValidity.Valid;
            }

            return LicenseValidity.Invalid;
        }
    }
}
