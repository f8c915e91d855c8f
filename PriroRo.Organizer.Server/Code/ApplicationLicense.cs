/*
 * Finds this machine's license file, hands its bytes to the AppLim runtime, and exposes the
 * runtime's verdict and license fields to the UI. The static constructor runs once before first
 * use, searches three places in turn and keeps the chosen path in licenseFile. ReloadLicense later
 * rereads that same path and publishes ApplicationLicenseReloaded so subscribers can refresh.
 * Every property queries InApplication, so each reflects whatever content was last loaded.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

using PriroRo.Organizer.IDataAccess;
using static PriroRo.Organizer.IDataAccess.Events;

using AppLim.NET;

namespace PriroRo.Organizer.Server.Code
{
    public static class ApplicationLicense
    {
	#region Fields
        [MethodImpl(MethodImplOptions.NoInlining)]
        static ApplicationLicense()
        {
            // First choice is serveredoc followed by the hardware ID and .lic, looked up relative
            // to the process's current working directory.
            licenseFile = "serveredoc" + InApplication.HardwareID + ".lic";
            if (File.Exists(licenseFile))
            {
                InApplication.LicenseContent = File.ReadAllBytes(licenseFile);
            }
            else
            {
                // Second choice is the hardware ID plus .lic inside the data folder; licenseFile
                // keeps this path even when no such file exists, so a later ReloadLicense looks
                // here.
                licenseFile = ApplicationHelper.DataPath + Path.DirectorySeparatorChar + InApplication.HardwareID + ".lic";
                if (File.Exists(licenseFile))
                {
                    InApplication.LicenseContent = File.ReadAllBytes(licenseFile);
                }
                else
                {
                    // check for any license file placed from outside the application
                    Directory.CreateDirectory(ApplicationHelper.DataPath);
                    // Any other .lic file dropped into the data folder is adopted: the first one
                    // found is copied to the hardware-ID name, then renamed with a yyyyMMddHHmmss
                    // timestamp suffix so the search does not pick it up again.
                    string[] files = Directory.GetFiles(ApplicationHelper.DataPath + Path.DirectorySeparatorChar, "*.lic");
                    if (files.Length > 0)
                    {
                        File.Copy(files[0], licenseFile);
                        File.Move(files[0], files[0] + "." + DateTime.Now.ToString("yyyyMMddHHmmss"));
                        // ReloadLicense reads the copied file and publishes the reload event while
                        // the type is still being initialized.
                        ReloadLicense();
                    }
                }
            }
        }

        /// <summary>
        /// Maps runtime state onto LicenseValidity: an invalid license gives Invalid and a
        /// non-trial one gives Valid. A trial gives TrialAboutToExpire when fewer than 15 days
        /// remain, otherwise Trial. For example, 30 total with 16 consumed leaves 14, giving
        /// TrialAboutToExpire, while 15 consumed leaves exactly 15, giving Trial.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static LicenseValidity IsValidLicenseAvailable()
        {
            if (InApplication.IsLicenseValid())
            {
                bool isTrial = InApplication.IsTrial();
                if (isTrial)
                {
                    int totalEvaluationDays = InApplication.EvaluationTimeTotal;
                    int daysConsumed = InApplication.EvaluationTimeConsumed;
                    if ((totalEvaluationDays - daysConsumed) < 15)
                    {
                        return LicenseValidity.TrialAboutToExpire;
                    }
                    return LicenseValidity.Trial;
                }
                return LicenseValidity.Valid;
            }
            return LicenseValidity.Invalid;
        }

        /// <summary>
        /// Total minus consumed evaluation time while the license is valid, otherwise 0; the same
        /// subtraction is made for non-trial licenses.
        /// </summary>
        public static int EvaluationTimeLeft
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (InApplication.IsLicenseValid())
                {
                    int totalEvaluationDays = InApplication.EvaluationTimeTotal;
                    int daysConsumed = InApplication.EvaluationTimeConsumed;
                    return totalEvaluationDays - daysConsumed;
                }
                return 0;
            }
        }

        public static string ComputerIdentificationNumber
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return InApplication.HardwareID;
            }
        }

        /// <summary>
        /// Reads a field from the loaded license's info table and returns "N/A" when the license is
        /// not valid; RegistrationCode below follows the same rule.
        /// </summary>
        public static string ProductName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (InApplication.IsLicenseValid())
                {
                    return InApplication.LicenseInfo["product_name"].ToString();
                }
                return "N/A";
            }
        }

        public static string RegistrationCode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (InApplication.IsLicenseValid())
                {
                    return InApplication.LicenseInfo["reg_code"].ToString();
                }
                return "N/A";
            }
        }

        /// <summary>
        /// Does nothing when the file at licenseFile is missing; otherwise it replaces the
        /// runtime's content and publishes true on ApplicationLicenseReloaded through the shared
        /// EventAggregator.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ReloadLicense()
        {
            if (File.Exists(licenseFile))
            {
                InApplication.LicenseContent = File.ReadAllBytes(licenseFile);
                EventAggregator.GetEvent<ApplicationLicenseReloaded>().Publish(true);
            }
        }
        #endregion

        #region Static and Const Fields

        /// <summary>
        /// Assigned only in the static constructor and read by ReloadLicense, so reloads always
        /// target the path chosen at startup.
        /// </summary>
        private static string licenseFile;
        #endregion
    }

    /// <summary>
    /// Composite event with a bool payload; ReloadLicense publishes true on it after new license
    /// content is loaded.
    /// </summary>
    public class ApplicationLicenseReloaded : Microsoft.Practices.Composite.Presentation.Events.CompositePresentationEvent<bool>
    {
    }
}
