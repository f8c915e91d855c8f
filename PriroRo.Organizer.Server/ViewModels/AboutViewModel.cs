using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using static PriroRo.Organizer.IDataAccess.Events;
using PriroRo.Organizer.Server.Code;
using PriroRo.Organizer.Server.Commands;
using PriroRo.Pdf.Converter.Registration;
using PriroRo.Organizer.UserControls;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.VisualBasic.ApplicationServices;
using System.ServiceModel;
namespace PriroRo.Organizer.Server.ViewModels
{
    /// <summary>
    /// Provides bindable properties and commands for the About dialog.
    /// </summary>
    public class AboutViewModel : ViewModelBase, IDialogWindow
    {
        /// <summary>
        /// Each command field is created lazily by its property getter and then reused, so bindings
        /// always receive the same instance.
        /// </summary>
        private DelegateCommand supportCommand;
        private DelegateCommand activateCommand;
        private DelegateCommand purchaseCommand;

        /// <summary>
        /// Subscribes with ThreadOption.UIThread so that OnApplicationLicenseReloaded raises
        /// PropertyChanged on the UI thread, where WPF bindings expect it.
        /// </summary>
        public AboutViewModel()
        {
            // subscribe to applicationlicense reloaded event
            EventAggregator.GetEvent<ApplicationLicenseReloaded>().Subscribe(OnApplicationLicenseReloaded, ThreadOption.UIThread);

        }

        #region Properties

        public string ProductEdition
        {
            get
            {                
                return ApplicationLicense.ProductName;
            }
        }

        public string Version
        {
            get
            {
                ApplicationBase ainfo = new ApplicationBase();
                return ainfo.Info.Version.ToString();
                
            }
        }

        public string Copyright
        {
            get
            {
                ApplicationBase ainfo = new ApplicationBase();
                return ainfo.Info.Copyright;                
            }
        }

        public string Description
        {
            get
            {
                ApplicationBase ainfo = new ApplicationBase();
                return ainfo.Info.Description;
            }
        }

        public string RegistrationCode
        {
            get
            {
                // Each branch queries IsValidLicenseAvailable again. A Valid license shows the
                // registration code, Trial and TrialAboutToExpire show the remaining evaluation
                // time, and any other result falls through to the invalid-license text.
                if (ApplicationLicense.IsValidLicenseAvailable() == LicenseValidity.Valid)
                {
                    return "Registered to \n\n" + ApplicationLicense.RegistrationCode + "\n\n";

                }
                else if (ApplicationLicense.IsValidLicenseAvailable() == LicenseValidity.Trial || ApplicationLicense.IsValidLicenseAvailable() == LicenseValidity.TrialAboutToExpire)
                {
                    return "Evaluation version: " + ApplicationLicense.EvaluationTimeLeft + " left\n\n";
                }
                else
                {
                    return "Invalid license! \n\n";
                }
            }
        }

        string activationCode;
        /// <summary>
        /// A plain field-backed property with no change notification; whether the Activate command
        /// is enabled is decided by CanActivate reading this value.
        /// </summary>
        public string ActivationCode
        {
            get { return activationCode; }
            set { activationCode = value; }
        }

        public string HardwareID
        {
            get
            {
                return ApplicationLicense.ComputerIdentificationNumber;
            }
        }

       

       

        #endregion

        #region Commands Region
        public ICommand SupportCommand
        {
            get
            {
                if (supportCommand == null)
                {
                    supportCommand = new DelegateCommand(OnSupport);
                }
                return supportCommand;
            }
        }

        // Open link to support page
        private void OnSupport()
        {
            ApplicationHelper.OpenUrl("http://vendor.example/support/");
        }

        public ICommand ActivateCommand
        {
            get
            {
                if (activateCommand == null)
                {
                    activateCommand = new DelegateCommand(OnActivate, CanActivate);
                }
                return activateCommand;
            }
        }

        private void OnActivate()
        {
            // The whole activation runs as the progress dialog's work. The returned result carries
            // an Error only if an exception escapes this lambda.
            ProgressDialogResult result = ProgressDialog.Execute("Activating ...", () => 
            {
                // A code rejected by the format check stops here after a message, before any
                // service call or file write.
                if (!ApplicationHelper.isRegistrationCode(ActivationCode))
                {
                    MessageBox.Show("Invalid activation code! Enter again or contact support to get updated activation code.", "Invalid Activation Code", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                RegistrationServiceClient registrationService = new RegistrationServiceClient();
                try
                {
                    byte[] data = registrationService.ActivateNetworkServer(ActivationCode, ApplicationLicense.ComputerIdentificationNumber);
                    // The license file is named after the computer identification number. For
                    // example, an ID of ABC123 gives DataPath followed by the separator and
                    // ABC123.lic.
                    string licenseFile = ApplicationHelper.DataPath + Path.DirectorySeparatorChar + ApplicationLicense.ComputerIdentificationNumber + ".lic";

                    // An existing license file is kept by renaming it with a suffix built from the
                    // current day, month, year, hour, minute and second, so the new bytes never
                    // overwrite it. File.Move throws if a file with that exact name already
                    // exists, as with two activations within the same second.
                    if (File.Exists(licenseFile))
                    {
                        File.Move(licenseFile, licenseFile + "-" + DateTime.Now.ToString("ddMMyyyy-HHmmss"));
                    }

                    File.WriteAllBytes(licenseFile, data);
                    MessageBox.Show("Your Code has been activated. This application will have an active onscreen notification message to indicate that activation was successfull. However, you have to shutdown and restart the application to notification to disappear properly.", "Your Code has been activated", MessageBoxButton.OK, MessageBoxImage.Information);


                }

                catch (FaultException ex)
                {

                    // Recognised fault code names show the service's own message under a matching
                    // title, and any other fault falls back to a generic incomplete-code message.
                    // Because the FaultException is caught here, it never reaches the progress
                    // dialog's result.
                    if (ex.Code.Name == "CrmLicensingInvalidSerialNumber")
                    {
                        MessageBox.Show(ex.Message, "Incomplete Activation Code", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else if (ex.Code.Name == "CrmLicensingActiveInstallCheckFailed")
                    {
                        MessageBox.Show(ex.Message, "Active Install Mismatch", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else if (ex.Code.Name == "CrmLicensingSerialNumberAlreadyInstalled")
                    {
                        MessageBox.Show(ex.Message, "Already Installed", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else
                    {
                        MessageBox.Show("You have entered an incomplete activation code. Please re-enter your activation code.", "Incomplete Activation Code", MessageBoxButton.OK, MessageBoxImage.Error);
                        
                    }
                }

            },
                new ProgressDialogSettings(false, false, true));  

            // OperationFailed is true only when Error is set, so the license is reloaded after any
            // run that did not throw out of the lambda. This includes the early return on an
            // invalid code, a handled fault, and a cancelled run, which leaves Error null.
            if (!result.OperationFailed)
            {                
                ApplicationLicense.ReloadLicense();
                
            }       
        }


        /// <summary>
        /// Keeps the Activate command disabled while the code is null, empty or whitespace only.
        /// </summary>
        private bool CanActivate()
        {
            return !String.IsNullOrWhiteSpace(this.ActivationCode);
        }

        public string TimeRemainingText
        {
            get 
            {
                // Both trial states show the time left; every other state, including an invalid
                // license, returns the fully-licensed text.
                if (ApplicationLicense.IsValidLicenseAvailable()== LicenseValidity.Trial || ApplicationLicense.IsValidLicenseAvailable()== LicenseValidity.TrialAboutToExpire)
                {
                    return "Time remaining of your evaluation ends in: " + ApplicationLicense.EvaluationTimeLeft + "!";
                }
                else
                {
                    return "You are using the fully licensed version of priroRo Total Information Management";
                }
            }
        }

        /// <summary>
        /// An auto-property with no default value: it stays null until something assigns it, and
        /// nothing in this class does.
        /// </summary>
        public ICommand DialogResultCommand
        {
            get;
            set;
        }
        #endregion


       



        /// <summary>
        /// Refreshes only the registration text, without reloading the license or touching the
        /// other license-dependent properties.
        /// </summary>
        internal void UpdateRegistrationCode()
        {
            OnPropertyChanged("RegistrationCode");
        }

        /// <summary>
        /// Returns true for every validity other than Valid, so trial, about-to-expire and invalid
        /// licenses all show the activation panel.
        /// </summary>
        public bool ActivatePanelVisible
        {
            get 
            {
                if (ApplicationLicense.IsValidLicenseAvailable()== LicenseValidity.Valid)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// The reloaded flag is ignored. These three properties are the ones whose getters branch
        /// on license validity, so they must be re-read after any reload.
        /// </summary>
        public void OnApplicationLicenseReloaded(bool reloaded)
        {
            OnPropertyChanged("TimeRemainingText");
            OnPropertyChanged("ActivatePanelVisible");
            OnPropertyChanged("RegistrationCode");
        }

        public ICommand PurchaseCommand
        {
            get
            {
                if (purchaseCommand == null)
                {
                    purchaseCommand = new DelegateCommand(OnPurchase);
                }
                return purchaseCommand;
            }
        }


        // Open link to purchase page
        private void OnPurchase()
        {
            ApplicationHelper.OpenUrl("http://vendor.example/purchase/");
        }

    }
}
