/*
 * Backs an About screen: it shows assembly metadata read by reflection and license details from
 * ApplicationLicense, and it exposes commands for purchase, activation and update checks.
 * Activation checks the code's format on the UI side, then calls the registration service on a
 * background task with the trimmed code and the computer identification number. It stores the
 * returned bytes as a license file, reloads the license and raises change notifications so
 * license-dependent bindings refresh. IsBusy is set before that task starts and cleared by a
 * continuation that runs however the task ends.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using PriroRo.Pdf.Converter.Code;
using PriroRo.Pdf.Converter.Registration;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;

namespace PriroRo.Pdf.Converter.ViewModel
{
    /// <summary>
    /// This class contains properties that the About view can data bind to.
    /// </summary>
    public class AboutViewModel : ViewModelBase
    {
       
        #region Members and constructor----------------------------

        /// <summary>
        /// The <see cref="PropertyChanged" /> name for the <see cref="IsBusy" /> property.
        /// </summary>
        public const string IsBusyPropertyName = "IsBusy";
        /// <summary>
        /// The <see cref="PropertyChanged" /> name for the <see cref="ActivationCode" /> property.
        /// </summary>
        public const string ActivationCodePropertyName = "ActivationCode";

        /// <summary>
        /// Backing field for IsBusy; it starts false, OnActivate sets it true and the task
        /// continuation sets it back to false.
        /// </summary>
        private bool _isBusy = false;
        /// <summary>
        /// Null until the view sets it, and CanActivate treats null or whitespace as not
        /// activatable.
        /// </summary>
        private string _activationCode;


        /// <summary>
        /// Initializes a new instance of the AboutViewModel class.
        /// </summary>
        public AboutViewModel()
        {
            // PurchaseCommand has no CanExecute predicate, so it is always enabled.
            this.PurchaseCommand = new RelayCommand(() =>
                                                   PriroRo.Pdf.Converter.Code.ApplicationHelper.OpenUrl(Constants.kPriceUrl)
                                                    );
            

            // ActivateCommand is enabled only while CanActivate returns true, so an empty code box
            // keeps the button disabled.
            this.ActivateCommand = new RelayCommand(()=>OnActivate(), ()=>CanActivate());
            this.CheckForUpdateCommand = new RelayCommand(() => OnCheckForUpdate());
        }

        /// <summary>
        /// Looks for the updater executable in the same folder as the running process's main
        /// module, and does nothing when that file is absent.
        /// </summary>
        void OnCheckForUpdate()
        {
            string autoUpdateFile = Path.Combine(Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName), "PriroRo.Pdf.Converter.AutoUpdate.exe");
            if (File.Exists(autoUpdateFile)==true)
            {
                // Starts the updater with the argument "StartCheckUpdate". Close only releases
                // this process handle, so the updater keeps running and this method does not wait
                // for it.
                Process p = Process.Start(autoUpdateFile, "StartCheckUpdate");
                p.Close();
            }
        }

        #endregion

        #region Command Properties

        /// <summary>
        /// Gets the PurchaseCommand.
        /// </summary>
        public RelayCommand PurchaseCommand { get; private set; }

        /// <summary>
        /// Gets the ActivateCommand.
        /// </summary>
        public RelayCommand ActivateCommand { get; private set; }

        /// <summary>
        /// Gets the <see cref="CheckForUpdateCommand" />.
        /// </summary>
        public RelayCommand CheckForUpdateCommand { get; private set; }
        #endregion

        void OnActivate()
        {
            //check if is license or activation code
            if (!ApplicationHelper.isRegistrationCode(ActivationCode))
            {
                // A code that fails the format check is rejected here, before any service call,
                // and IsBusy stays false.
                MessageBox.Show(PriroRo.Pdf.Converter.Resources.Strings.Price_ActivationCode_Invalid, PriroRo.Pdf.Converter.Resources.Strings.Price_ActivationCode, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // Set before the task starts. ContinueWith is registered without options, so it resets
            // IsBusy whether the task completes or faults.
            IsBusy = true;
            Task.Factory.StartNew(() =>
            {
                // The service client is disposed when the using block ends, on success or after a
                // caught fault.
                using (PriroRo.Pdf.Converter.Registration.RegistrationServiceClient client = new PriroRo.Pdf.Converter.Registration.RegistrationServiceClient())
                {
                    try
                    {
                        PortableSettingsProvider portableSettingProvider = new PortableSettingsProvider();

                        // Only this service-bound copy is trimmed; the earlier format check and
                        // CanActivate look at the untrimmed value.
                        string activationCodeTrim = ActivationCode.Trim();
                        Debug.WriteLine("Start activating object ");
                        // The service returns the license file content for this code and machine
                        // pair.
                        byte[] licenseFileContent = client.ActivatePdfConverter(activationCodeTrim, ApplicationLicense.ComputerIdentificationNumber);
                        Debug.WriteLine("End activating object ");

                        // The path is the settings folder, a separator, the computer
                        // identification number and ".licx"; for identification number X1 the file
                        // is X1.licx.
                        string licensePath = portableSettingProvider.GetAppSettingsPath() + Path.DirectorySeparatorChar + ApplicationLicense.ComputerIdentificationNumber + ".licx";
                        if (File.Exists(licensePath))
                        {
                            // An existing license is renamed rather than overwritten. The suffix
                            // ".old" plus a timestamp in the pattern
                            // year_day_month_hour_minute_second keeps earlier licenses side by
                            // side.
                            System.IO.File.Move(licensePath, licensePath + ".old" + DateTime.Now.ToString(@"yyyy_dd_MM_hh_mm_ss"));
                        }
                        // Written only after any older file has been moved aside, so WriteAllBytes
                        // creates a fresh file.
                        File.WriteAllBytes(licensePath, licenseFileContent);

                        // Reloading makes the new file take effect, so that ShowUpgradePanel and
                        // the product name read the updated license when the notifications below
                        // refresh them.
                        ApplicationLicense.ReloadLicense();

                        this.RaisePropertyChanged("ShowUpgradePanel");
                        this.RaisePropertyChanged("ProductName");

                        MessageBox.Show(PriroRo.Pdf.Converter.Resources.Strings.Price_ActivationSucceed, PriroRo.Pdf.Converter.Resources.Strings.Price_ActivationCode, MessageBoxButton.OK, MessageBoxImage.Information);

                    }
                    catch (System.ServiceModel.FaultException ex)
                    {
                        // Fault codes A-001 and A-002 show the service's own message; any other
                        // fault code shows the generic invalid-code message. Exceptions that are
                        // not FaultException are not caught here and leave the task faulted.
                        if (ex.Code.Name == "A-001")
                        {
                            MessageBox.Show(ex.Message, PriroRo.Pdf.Converter.Resources.Strings.Price_ActivationCode, MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                        else if (ex.Code.Name == "A-002")
                        {
                            MessageBox.Show(ex.Message, PriroRo.Pdf.Converter.Resources.Strings.Price_ActivationCode, MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                        else
                        {
                            MessageBox.Show(PriroRo.Pdf.Converter.Resources.Strings.Price_ActivationCode_Invalid, PriroRo.Pdf.Converter.Resources.Strings.Price_ActivationCode, MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                    }
                }
            }).ContinueWith((task) => IsBusy = false);

            return;
        }

        /// <summary>
        /// Determines whether [can activate].
        /// </summary>
        bool CanActivate()
        {
            // Only checks that some non-whitespace text exists; format validation happens in
            // OnActivate.
            return !string.IsNullOrWhiteSpace(ActivationCode);
        }

        #region ViewModel properties

        /// <summary>
        /// Sets and gets the IsBusy property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }

            set
            {
                // The equality guard skips the notification when the value does not change, so
                // repeated assignments raise no events.
                if (_isBusy == value)
                {
                    return;
                }

                _isBusy = value;

                // Update bindings, no broadcast
                RaisePropertyChanged(IsBusyPropertyName);
            }
        }

        /// <summary>
        /// Sets and gets the ActivationCode property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string ActivationCode
        {
            get
            {
                return _activationCode;
            }

            set
            {
                // Uses ordinal string equality, so a change in letter case alone still counts as a
                // change and raises the notification.
                if (_activationCode == value)
                {
                    return;
                }

                _activationCode = value;

                // Update bindings, no broadcast
                RaisePropertyChanged(ActivationCodePropertyName);
            }
        }


        /// <summary>
        /// Gets a value indicating whether [show upgrade panel].
        /// </summary>
        /// <value>
        /// <c>true</c> if [show upgrade panel]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowUpgradePanel
        {
            get
            {
                // True when the license is reported invalid, or when the licensed product name
                // contains the localized Lite text. Either case keeps the upgrade panel visible.
                return ApplicationLicense.IsValidLicenseAvailable() == LicenseValidity.Invalid || ApplicationLicense.ProductName.Contains(PriroRo.Pdf.Converter.Resources.Strings.Price_Lite);
            }
        }

        /// <summary>
        /// Gets the company.
        /// </summary>
        public string Company
        {
            get
            {
                // Returns an empty string when the assembly has no company attribute.
                return CalculatePropertyValue<AssemblyCompanyAttribute>("Company");
            }
        }

        /// <summary>
        /// Gets the copyright.
        /// </summary>
        public string Copyright
        {
            get
            {
                return CalculatePropertyValue<AssemblyCopyrightAttribute>("Copyright");
            }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        public string Description
        {
            get
            {
                return CalculatePropertyValue<AssemblyDescriptionAttribute>("Description");
            }
        }

        /// <summary>
        /// Gets the product.
        /// </summary>
        public string Product
        {
            get
            {
                return CalculatePropertyValue<AssemblyProductAttribute>("Product");
            }
        }

        /// <summary>
        /// Gets the product edition.
        /// </summary>
        public static string ProductEdition
        {
            get
            {
                // Static and not cached, so each read reflects the license as last loaded.
                return ApplicationLicense.ProductName;
            }
        }

        /// <summary>
        /// Gets the computer identification number.
        /// </summary>
        /// <value>
        /// The computer identification number.
        /// </value>
        public static string ComputerIdentificationNumber
        {
            get
            {
                return ApplicationLicense.ComputerIdentificationNumber;
            }
        }

        /// <summary>
        /// Gets the version.
        /// </summary>
        public string Version
        {
            get
            {
                string version = string.Empty;
                Version v = Assembly.GetExecutingAssembly().GetName().Version;
                if (v != null)
                {
                    version = v.ToString();
                }
                return version;
            }
        }

        #endregion

        /// <summary>
        /// Calculates the property value.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        string CalculatePropertyValue<T>(string propertyName)
        {
            string result = string.Empty;
            Object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(T), false);
            if (attributes.Length > 0)
            {
                T attribute = (T)attributes[0];
                PropertyInfo propInfo = attribute.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
                if (propInfo != null)
                {
                    // The as cast yields null if the property's value is not a string. If the
                    // attribute or the property is missing, this line is never reached and the
                    // empty string from the start is returned.
                    result = propInfo.GetValue(attributes[0], null) as string;
                }
            }
            return result;
        }
    }
}
