/*
 * Starts and runs the WPF side of the organizer. At startup it registers view types by key and
 * applies the rendering and window-position settings. It then shows a license dialog and a
 * server-connection dialog in turn. Only when both return true does it show the splash and main
 * window and run any command-line action. ProcessArgs maps a first-argument switch to a main
 * view-model command, both on first launch and when a later launch forwards its arguments. The
 * exit handler reads ErrorExit and the server dialog result to decide whether to disconnect from
 * the data layer.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Interop;
using PriroRo.Organizer.Code;
using PriroRo.Organizer.IDataAccess;
using PriroRo.Organizer.ViewModels;
using PriroRo.Organizer.Views;
using Microsoft.Practices.Composite.Presentation.Events;

namespace PriroRo.Organizer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Command-line switches, matched against the first argument in ProcessArgs by exact,
        /// case-sensitive string comparison; any other value is ignored.
        /// </summary>
        public const string SCAN_COMMAND = "/s";
        public const string IMPORT_COMMAND = "/i";
        public const string OCR_IMPORT_COMMAND = "/ocr";
        public const string SCREEN_CAPTURE_COMMAND = "/screen";
        public const string IMPORT_FROM_PRINTER_COMMAND = "/prn_imp";

        /// <summary>
        /// Brings the main window to the front; the single-instance manager calls it when a later
        /// launch is forwarded to this process.
        /// </summary>
        internal void Activate()
        {
            this.mainView.Activate();
        }

        /// <summary>
        /// Maps string keys to view types on the shared UIServiceProvider, so code elsewhere can
        /// open a view by key; OnStartup runs this before any window is created.
        /// </summary>
        private static void RegisterUIServices()
        {
            var sp = Organizer.Code.UIServiceProvider.Instance;

            sp.Register("AddEditLabelView", typeof(AddEditLabelView));
            sp.Register("AboutView", typeof(AboutView));
            sp.Register("ImportDocumentsView", typeof(ImportDocumentsView));
            sp.Register("AddEditLabelGroupView", typeof(AddEditLabelGroupView));
            sp.Register("AllLabelGroupsView", typeof(AllLabelGroupsView));
            sp.Register("DeleteDocumentsView", typeof(DeleteDocumentsView));
            sp.Register("ScanDocumentView", typeof(ScanDocumentView));
            sp.Register("OpenPdfDocumentView", typeof(OpenPdfDocumentView));
            sp.Register("ApplyLabelsView", typeof(ApplyLabelsView));
            sp.Register("CropImageView", typeof(CropImageView));
            sp.Register("OptionsView", typeof(OptionsView));
            sp.Register("StatusView", typeof(StatusView));
            sp.Register("BatchEmailView", typeof(BatchEmailView));
            sp.Register("BatchExportView", typeof(BatchExportView));
            sp.Register("SelectPrinterView", typeof(SelectPrinterView));
            sp.Register("ReorderPdfPagesView", typeof(ReorderPdfPagesView));
            sp.Register("AddPasswordView", typeof(AddPasswordView));
            sp.Register("OcrAndImportDocumentsView", typeof(OcrAndImportDocumentsView));
            sp.Register("OpenOtherDocumentView", typeof(OpenOtherDocumentView));
            sp.Register("ReviewPageView", typeof(ReviewPageView));
            sp.Register("ScreenCaptureView", typeof(ScreenCaptureView));
            sp.Register("FolderMonitorAddEditView", typeof(FolderMonitorAddEditView));
            sp.Register("MergePdfFilesView", typeof(MergePdfFilesView));
            sp.Register("AddPdfPasswordView", typeof(AddPdfPasswordView));
            sp.Register("RemovePdfPasswordView", typeof(RemovePdfPasswordView));
            sp.Register("FolderImportView", typeof(FolderImportView));
            sp.Register("EnterpriseConnectionView", typeof(EnterpriseConnectionView));
            sp.Register("AllFolderMonitorsView", typeof(AllFolderMonitorsView));
            sp.Register("OnlineBackupsView", typeof(OnlineBackupsView));
            sp.Register("SplashView", typeof(SplashView));
            sp.Register("VersionCheckInView", typeof(VersionCheckInView));
            sp.Register("VersionHistoryView", typeof(VersionHistoryView));
            sp.Register("CloudConnectionView", typeof(CloudConnectionView));
            sp.Register("AuditLogView", typeof(AuditLogView));
            sp.Register("ValidateLicenseView", typeof(ValidateLicenseView));
        }

        /// <summary>
        /// Disconnects only when the server dialog returned true and no error path set ErrorExit,
        /// so a lost connection or a crash skips Disconnect; settings are saved on every exit.
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            if(!ErrorExit)
            {   
                if (serverConnectionSuccessful == true)
                {
                    PriroRo.Organizer.Models.DataAccess.Disconnect();
                }
            }

            PriroRo.Organizer.Properties.Settings.Default.Save();
        }

        private void OnStartup(object sender, StartupEventArgs e)
        {
            // Set before any window is created, so all rendering in the process uses software
            // mode.
            if (PriroRo.Organizer.Properties.Settings.Default.EnableSoftwareRendering)
            {
                RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            }

            RegisterUIServices();
            InitializeGdPictureSdk();
            ValidateMainWindowPosition();

            //for registry temporary edits
            using (var registryKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\priroRo LLC"))
            {
                // Records the running executable's full path under the current user's registry
                // key; CreateSubKey opens the key if it already exists.
                registryKey.SetValue("ApplicationExecutable", System.Reflection.Assembly.GetExecutingAssembly().Location);
            }

            // Created before the dialogs, so Activate and ProcessArgs always have a window to work
            // with; it is closed again if either dialog fails.
            mainView = new MainView(); //Initialize the main window

            var validateLicenseDlg = new PriroRo.Organizer.Views.ValidateLicenseView();
            var validateLicenseVm = new PriroRo.Organizer.ViewModels.ValidateLicenseViewModel();
            // The view model reports its result by passing a bool, and setting DialogResult closes
            // the modal dialog with that value.
            validateLicenseVm.DialogResultCommand = new RelayCommand((o) => { validateLicenseDlg.DialogResult = (bool)o; });
            validateLicenseDlg.DataContext = validateLicenseVm;

            // ShowDialog returns bool?, so both false and null count as a refused license.
            if (validateLicenseDlg.ShowDialog() == true)
            {
                var connectionDlg = new PriroRo.Organizer.Views.ServerConnectionView();
                var connectionVm = new PriroRo.Organizer.ViewModels.ServerConnectionViewModel();
                connectionVm.DialogResultCommand = new RelayCommand((o) => { connectionDlg.DialogResult = (bool)o; });
                connectionDlg.DataContext = connectionVm;
                // Kept for Application_Exit, which disconnects only when this is true.
                serverConnectionSuccessful = connectionDlg.ShowDialog();

                if (serverConnectionSuccessful == true)
                {
                    var splashView = new PriroRo.Organizer.Views.SplashView();
                    splashView.DataContext = new PriroRo.Organizer.ViewModels.SplashViewModel();
                    splashView.Show();

                    // ProcessArgs casts this DataContext to MainViewModel, and it is set only on
                    // this successful path.
                    mainView.DataContext = new PriroRo.Organizer.ViewModels.MainViewModel();
                    mainView.Show();

                    ProcessArgs(e.Args, true);
                }
                else
                {
                    mainView.Close();
                }
            }
            else
            {
                mainView.Close();
            }

            // Subscribed on every path; ThreadOption.UIThread runs the handler on the dispatcher
            // thread, so it can show a message box and shut down.
            IDataAccess.Events.EventAggregator.GetEvent<ServerConnectionUnavailableEvent>().Subscribe(OnServerConnectionUnavailable, ThreadOption.UIThread);
        }

        private void ValidateMainWindowPosition()
        {
            Organizer.Code.ApplicationHelper.ValidateMainWindowPosition();
        }

        private void InitializeGdPictureSdk()
        {
            Organizer.Code.ApplicationHelper.InitializeGdPictureSdk();
        }

        /// <summary>
        /// Sets ErrorExit before Shutdown, so Application_Exit skips Disconnect on a connection
        /// that is already lost.
        /// </summary>
        private void OnServerConnectionUnavailable(Exception e)
        {
            UIServiceProvider.Instance.ShowMessageBox("Connection with Server lost. Please restart priroRo Organizer.", "Server Connection Lost", MessageBoxButton.OK, MessageBoxImage.Hand);
            ErrorExit = true;
            Current.Shutdown();
        }

        /// <summary>
        /// Only args[0] selects the action, and an empty array does nothing; isFirstInstance is not
        /// read here. Each branch casts mainView.DataContext to MainViewModel, so this relies on
        /// the successful startup path having set it.
        /// </summary>
        public void ProcessArgs(string[] args, bool isFirstInstance)
        {
            if (args.Length > 0)
            {
                if (args[0] == SCAN_COMMAND)
                {
                    ((MainViewModel)mainView.DataContext).ScanDocumentCommand.Execute(null);
                }
                else if (args[0] == IMPORT_COMMAND)
                {
                    ((MainViewModel)mainView.DataContext).ImportDocumentsCommand.Execute(null);
                }
                else if (args[0] == OCR_IMPORT_COMMAND)
                {
                    ((MainViewModel)mainView.DataContext).OcrAndImportDocumentsCommand.Execute(null);
                }
                else if (args[0] == SCREEN_CAPTURE_COMMAND)
                {
                    ((MainViewModel)mainView.DataContext).ScreenCaptureCommand.Execute(null);
                }
                else if (args[0] == IMPORT_FROM_PRINTER_COMMAND)
                {
                    // For printer import the file path is args[1]; for example "/prn_imp
                    // report.pdf" imports report.pdf. While thumbnail creation is running, the
                    // path is queued for that process instead of being imported directly.
                    if (Code.OfficeDocument.ThumbnailCreationInProcess)
                    {
                        Code.OfficeDocument.ThumbnailFileQueue.Enqueue(args[1]);

                        //end the current loop
                        Code.OfficeDocument.ThumbnailCreationInProcess = false;
                    }
                    else
                    {
                        ((MainViewModel)mainView.DataContext).ImportFromPrinter(args[1]);
                    }
                }
            }
        }

        /// <summary>
        /// Kept for the life of the application; Activate and ProcessArgs reach the main view model
        /// through it.
        /// </summary>
        private MainView mainView;

        /// <summary>
        /// Set by the connection-lost and unhandled-exception handlers and read by
        /// Application_Exit.
        /// </summary>
        public bool ErrorExit { get; set; }
        /// <summary>
        /// Starts false, so an exit before the server dialog has run never disconnects.
        /// </summary>
        Nullable<bool> serverConnectionSuccessful = false;
        private NLog.Logger logger = NLog.LogManager.GetLogger("App");
        public readonly static string ApplicationPath = System.Reflection.Assembly.GetExecutingAssembly().Location;

        /// <summary>
        /// Handles any exception left unhandled on the UI thread: it writes a report to the
        /// desktop, shows it in a dialog, then ends the application.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            ErrorExit = true;

            //Get the application and os information
            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            var osInfo = new Microsoft.VisualBasic.Devices.ComputerInfo();

            //Log the exception
            var folder = Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
            // The launcher's handler writes to the same desktop file, and each crash overwrites
            // the previous report.
            var filePath = folder + System.IO.Path.DirectorySeparatorChar + "priroRo Organizer Error Report.txt";


            // The report holds the product name, the assembly version, the OS name, the installed
            // UI culture and the full exception text.
            var errorMessage = ApplicationLicense.ProductName + " (" + version + ")" + "\r\n" +
                                                        "OS Name: " + osInfo.OSFullName + "\r\n" +
                                                        "Language: " + osInfo.InstalledUICulture.DisplayName + "\r\n" +
                                                        e.Exception.ToString() + "\r\n" + "\r\n";

            // Appends the contents of the TWAIN log file when that file exists.
            if (File.Exists(ApplicationHelper.TwainLogPath))
                errorMessage += File.ReadAllText(ApplicationHelper.TwainLogPath);

            File.WriteAllText(filePath, errorMessage);

            logger.Error(errorMessage);

            var crashReport = new PriroRo.Organizer.Views.ErrorReportingView();

            // The error dialog's view model receives the path of the report just written.
            var vm = new ViewModels.ErrorReportingViewModel(filePath);
            vm.DialogResultCommand = new RelayCommand(o => crashReport.DialogResult = (bool)o);
            crashReport.DataContext = vm;
            crashReport.ShowDialog();

            // Shutdown is requested only after the modal dialog closes; setting Handled to true
            // keeps WPF from treating the exception as fatal itself.
            Current.Shutdown();
            e.Handled = true;
        }
    }
}
