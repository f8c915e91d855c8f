/*
 * Runs the server's main window: it hosts the document service on this machine behind a license
 * check and exposes the settings and admin commands. Starting runs a chain of checks before it
 * builds and opens a ServiceHost on the saved IP address and port. These are the database, a
 * writable document folder, no running "PRIROROServer" Windows service and at least one user.
 * IsServerStopped is read from that host's state and gates both the start and stop commands. A
 * DispatcherTimer reloads the license on every tick and closes a running host once the license is
 * invalid. Setting properties write straight to the application settings and save at once, while
 * the rebuild command re-indexes every document in batches behind a progress dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using PriroRo.Organizer.Entities;
using PriroRo.Organizer.IDataAccess;
using PriroRo.Organizer.Lucene;
using PriroRo.Organizer.ServiceLibrary;
using PriroRo.Organizer.Server.Code;
using PriroRo.Organizer.Server.Commands;
using PriroRo.Organizer.Server.Properties;
using PriroRo.Organizer.Server.ViewModels;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Collections.Concurrent;

using PriroRo.Organizer.UserControls;

namespace PriroRo.Organizer.Server
{
    public class MainViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Built eagerly in the constructor rather than lazily, because every timer tick calls
        /// UpdateRegistrationCode on it.
        /// </summary>
        private AboutViewModel aboutViewModel;
        /// <summary>
        /// A DispatcherTimer ticks on the dispatcher of the thread that created it, so the tick
        /// handler can show message boxes and close the host directly.
        /// </summary>
        DispatcherTimer _timer;
        /// <summary>
        /// Null until the first successful CreateDocumentServiceHost; each later start replaces it,
        /// and IsServerStopped treats both null and Closed as stopped.
        /// </summary>
        private ServiceHost serviceHost;

        #endregion Fields

        #region Properties

        public AboutViewModel AboutViewModel
        {
            get
            {
                return this.aboutViewModel;
            }
        }

        private AuditLogViewModel auditLogViewModel;
        private BackupViewModel backupViewModel;
        private RestoreViewModel restoreViewModel;
        private RecycleBinViewModel recycleBinViewModel;

        /// <summary>
        /// Each child view model is made on first read and kept, so its timers run once.
        /// </summary>
        public AuditLogViewModel AuditLogViewModel
        {
            get
            {
                return auditLogViewModel ?? (auditLogViewModel = new AuditLogViewModel());
            }
        }

        public BackupViewModel BackupViewModel
        {
            get
            {
                return backupViewModel ?? (backupViewModel = new BackupViewModel());
            }
        }

        public RestoreViewModel RestoreViewModel
        {
            get
            {
                return restoreViewModel ?? (restoreViewModel = new RestoreViewModel());
            }
        }

        /// <summary>
        /// Constant true, so anything bound to it is always enabled or visible.
        /// </summary>
        public Boolean NotSqlEdition
        {
            get
            {
                return true;
            }
        }

        public RecycleBinViewModel RecycleBinViewModel
        {
            get
            {
                return recycleBinViewModel ?? (recycleBinViewModel = new RecycleBinViewModel());
            }
        }

        #endregion Properties

        #region Constructor

        public MainViewModel() : base()
        {
            this.aboutViewModel = new AboutViewModel();

            _timer = new DispatcherTimer();
            _timer.Tick += new EventHandler(_timer_Tick);
            _timer.Interval = TimeSpan.FromMinutes(15);

            // Only this later assignment takes effect, so the license is rechecked every 15
            // seconds.
            _timer.Interval = TimeSpan.FromSeconds(15);

            _timer.Start();
        }

        /// <summary>
        /// Reloads the license and refreshes the registration code shown in About before judging
        /// validity, so the check sees the current license.
        /// </summary>
        void _timer_Tick(object sender, EventArgs e)
        {
            ApplicationLicense.ReloadLicense();

            this.aboutViewModel.UpdateRegistrationCode();

            // CanStopService is false while serviceHost is null, which keeps OnStopService from
            // dereferencing a missing host; any state other than Closed, such as Opening or
            // Faulted, still counts as running here.
            if (ApplicationLicense.IsValidLicenseAvailable() == LicenseValidity.Invalid && this.CanStopService())
            {
                this.OnStopService();
            }
        }

        #endregion Constructor

        #region Server

        #region Properties

        public List<String> AvailableIPAddresses
        {
            get
            {
                List<String> availableIPAddresses = new List<String>();

                IPHostEntry ipHostEntry = Dns.GetHostEntry(Dns.GetHostName());

                foreach (IPAddress ipAddress in ipHostEntry.AddressList)
                {
                    if (ipAddress.AddressFamily == AddressFamily.InterNetwork)
                    {
                        availableIPAddresses.Add(ipAddress.ToString());
                    }
                }

                return availableIPAddresses;
            }
        }

        /// <summary>
        /// The port text is saved unchecked; an unusable value only shows up when
        /// CreateDocumentServiceHost throws at the next start.
        /// </summary>
        public String PortNumber
        {
            get
            {
                return Settings.Default.Port;
            }
            set
            {
                Settings.Default.Port = value;
                Settings.Default.Save();
                OnPropertyChanged("PortNumber");
            }
        }

        public String SelectedIPAddress
        {
            get
            {
                return Settings.Default.IPAddress;
            }
            set
            {
                // A null from the binding is ignored, so the saved address is kept rather than
                // erased.
                if (value != null)
                {
                    Settings.Default.IPAddress = value;
                    Settings.Default.Save();
                    OnPropertyChanged("SelectedIPAddress");
                }
            }
        }

        public String LocalPath
        {
            get
            {
                return Settings.Default.LocalPath;
            }
        }

        #endregion Properties

        #region Start

        #region Commands

        protected DelegateCommand startServiceCommand;

        public ICommand StartServiceCommand
        {
            get
            {
                if (this.startServiceCommand == null)
                {
                    this.startServiceCommand = new DelegateCommand(OnStartService, CanStartService);
                }

                return this.startServiceCommand;
            }
        }

        /// <summary>
        /// Each failing check shows its own message and ends the start, so later steps never run
        /// against a missing database, an unwritable folder or a running Windows service.
        /// </summary>
        private void OnStartService()
        {
            if (ApplicationHelper.CheckDatabase() == false)
            {
                return;
            }
            if (CheckDocumentStore() == false)
            {
                return;
            }

            if (CheckIfWindowsServiceIsRunning())
                return;

            // The current folder and versioning settings are copied into ServiceSettings on each
            // start, so edits made while stopped take effect at the next start.
            ServiceSettings.LocalPath = this.LocalPath;
            ServiceSettings.VersioningEnabled = Properties.Settings.Default.VersioningEnabled;
            ServiceSettings.MaxNumberOfVersions = Properties.Settings.Default.MaxNumberOfVersions;
            using (ServerDBContainer serverDBContainer = new ServerDBContainer(ServiceSettings.EntityConnectionStringEx))
            {
                // An empty Users table blocks the start.
                if (serverDBContainer.Users.Count() == 0)
                {
                    MessageBox.Show("Es sind keine Benutzer vorhanden.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);

                    return;
                }
            }

            try
            {
                // Only errors raised while building the host, such as an unparsable address or
                // port, are caught here; errors during Open are reported through
                // serviceHost_Faulted.
                this.serviceHost = ApplicationHelper.CreateDocumentServiceHost(this.SelectedIPAddress, PortNumber);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Der Server konnte nicht gestartet werden, da die IP-Adresse oder Portnummer ungültig ist.\n" + ex.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Attached before Open so that a host faulting while it opens is already handled.
            this.serviceHost.Faulted += new EventHandler(serviceHost_Faulted);
            try
            {
                this.serviceHost.Open();
            }
            catch (Exception)
            {
                // A host that fails to open is faulted first, and serviceHost_Faulted has told the
                // user and aborted it.
            }

            // Raised whether or not Open succeeded, so bindings on IsServerStopped read the host's
            // new state.
            OnPropertyChanged("IsServerStopped");
        }


        /// <summary>
        /// Probes write access by deleting any old writeAccessTest.txt in LocalPath and creating an
        /// empty one, which is left in place. Any exception, including a missing folder or a null
        /// path, shows the message and returns false.
        /// </summary>
        private bool CheckDocumentStore()
        {
            try
            {
                String filePath = System.IO.Path.Combine(this.LocalPath, "writeAccessTest.txt");

                if (File.Exists(filePath))
                    File.Delete(filePath);

                FileStream fs = File.Open(filePath, FileMode.Create);
                fs.Close();

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Nicht ausreichende Berechtigungen für Verzeichnis " + this.LocalPath + " vorhanden.\n" + ex.Message,
                                "Fehler",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);

                return false;
            }
        }

        /// <summary>
        /// Returns true only when a Windows service named PRIROROServer exists and reports Running.
        /// Any other status, or an exception such as the service not being installed, returns false
        /// so the start goes on.
        /// </summary>
        private bool CheckIfWindowsServiceIsRunning()
        {
            try
            {
                using ServiceController sc = new ServiceController("PRIROROServer");
                if (sc.Status.Equals(ServiceControllerStatus.Running))
                {
                    MessageBox.Show("Der Windowsdienst \"PRIROROServer\" ist auf diesem PC gestartet!\nDer Server kann hier nicht gestartet werden!\nBitte beenden Sie den Dienst, bevor Sie mit dem Server arbeiten möchten.\nSiehe Programmhandbuch auf die Seite 7ff.",
                                    "Fehler",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Error);
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Abort takes the host to Closed, so IsServerStopped becomes true and the start command
        /// can be used again; errors from Abort itself are swallowed.
        /// </summary>
        void serviceHost_Faulted(object sender, EventArgs e)
        {
            try
            {
                this.serviceHost.Abort();
            }
            catch
            {
            }

            MessageBox.Show("Der Server konnte nicht gestartet werden, da die Portnummer (" + this.PortNumber + ") bereits reserviert/verwendet wird.",
                            "Fehler",
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);

            OnPropertyChanged("IsServerStopped");
        }

        /// <summary>
        /// Enabled only while the license is not Invalid, the address, port and folder are all
        /// non-blank, and no host is open; license states other than Invalid still allow a start.
        /// </summary>
        private bool CanStartService()
        {
            if (ApplicationLicense.IsValidLicenseAvailable() == LicenseValidity.Invalid ||
                String.IsNullOrWhiteSpace(this.SelectedIPAddress) ||
                String.IsNullOrWhiteSpace(this.PortNumber) ||
                String.IsNullOrWhiteSpace(this.LocalPath) ||
                this.IsServerStopped == false)
            {
                return false;
            }

            return true;
        }

        #endregion Commands

        #endregion Start

        #region Stop

        #region Commands

        protected DelegateCommand stopServiceCommand;

        public ICommand StopServiceCommand
        {
            get
            {
                if (this.stopServiceCommand == null)
                {
                    this.stopServiceCommand = new DelegateCommand(OnStopService, CanStopService);
                }

                return this.stopServiceCommand;
            }
        }

        /// <summary>
        /// Tries a graceful Close first; if that throws, for example on a faulted host, Abort is
        /// used instead, and errors from both are swallowed. The caller must ensure serviceHost is
        /// not null, as CanStopService does.
        /// </summary>
        private void OnStopService()
        {
            try
            {
                this.serviceHost.Close();
            }
            catch
            {
                try
                {
                    this.serviceHost.Abort();
                }
                catch
                {
                }
            }

            OnPropertyChanged("IsServerStopped");
        }

        private bool CanStopService()
        {
            return !IsServerStopped;
        }

        #endregion Commands

        /// <summary>
        /// Only a null host or one in the Closed state counts as stopped, so Created, Opening,
        /// Opened and Faulted hosts all block a new start.
        /// </summary>
        public Boolean IsServerStopped
        {
            get
            {
                return this.serviceHost == null || this.serviceHost.State == System.ServiceModel.CommunicationState.Closed;
            }
        }

        #endregion Stop

        #endregion Server

        #region Users

        #region Properties

        #endregion Properties

        #region Commands

        protected DelegateCommand editUsersCommand;

        public ICommand EditUsersCommand
        {
            get
            {
                if (this.editUsersCommand == null)
                {
                    this.editUsersCommand = new DelegateCommand(OnEditUsers);
                }

                return this.editUsersCommand;
            }
        }

        /// <summary>
        /// A new UsersDialogViewModel is made on each open, so the dialog reloads the users from
        /// the database every time.
        /// </summary>
        private void OnEditUsers()
        {
            UsersDialog dialog = new UsersDialog();

            dialog.Owner = ApplicationHelper.GetActiveWindow();
            dialog.DataContext = new UsersDialogViewModel();
            dialog.ShowDialog();

        }

        #endregion Commands

        #endregion Users

        #region Settings

        #region Commands

        protected DelegateCommand changeDataLocationCommand;

        public ICommand ChangeDataLocationCommand
        {
            get
            {
                if (this.changeDataLocationCommand == null)
                {
                    this.changeDataLocationCommand = new DelegateCommand(OnChangeDataLocation);
                }

                return this.changeDataLocationCommand;
            }
        }

        /// <summary>
        /// Cancelling the picker leaves the saved folder unchanged; a new folder only reaches
        /// ServiceSettings at the next start.
        /// </summary>
        private void OnChangeDataLocation()
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.Description = "Wählen Sie bitte einen Ordner aus, in dem die priroRoForms System-Daten (also die Dokumente usw.) gespeichert werden sollen.";

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Settings.Default.LocalPath = dialog.SelectedPath;
                Settings.Default.Save();
                OnPropertyChanged("LocalPath");
            }
        }

        protected DelegateCommand rebuildSearchIndexCommand;
        public ICommand RebuildSearchIndexCommand
        {
            get
            {
                if (rebuildSearchIndexCommand == null)
                    this.rebuildSearchIndexCommand = new DelegateCommand(OnRebuildSearchIndex);

                return this.rebuildSearchIndexCommand;
            }
        }

        private void OnRebuildSearchIndex()
        {
            // Set before the confirmation prompt, so ServiceSettings.LocalPath is updated even
            // when the user answers No.
            ServiceSettings.LocalPath = this.LocalPath;

            if (MessageBox.Show("Wollen Sie wirklich den WDC Suchindex neu aufbauen?", "WDC Indexierung", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                String operationText = "WDC Indexierung wird durchgeführt...";
                // Counts the documents, stops at once if there are none, then walks ranges of at
                // most 500 and fetches each range's IDs with GetAll(start, length).
                Action progressDialogWorkAction = () =>
                {
                    priroRoService service = new priroRoService();
                    Int32 counter = 0;
                    Int32 documentCount = service.Count();
                    if (documentCount == 0)
                        return;
                    // For example, 1,230 documents give the ranges 0–500, 500–1000 and 1000–1230,
                    // so the last GetAll call asks for 230 IDs starting at 1000.
                    OrderablePartitioner<Tuple<int, int>> partitioner = Partitioner.Create(0, documentCount, 500);
                    foreach (Tuple<int, int> i in partitioner.GetDynamicPartitions())
                    {
                        List<Guid> documentIDs = service.GetAll(i.Item1, i.Item2 - i.Item1);
                        // The documents of one batch are indexed in parallel, so the shared
                        // counter is raised with Interlocked. A document that throws is skipped
                        // silently and not counted, so progress can finish below 100.
                        Parallel.ForEach(documentIDs, (documentID) =>
                        {
                            try
                            {
                                Document currentDocument = ((IDocuments)service).Get(documentID);
                                string fileText = AdvanceSearch.GetFileText(currentDocument.FileName);
                                AdvanceSearch.AddUpdateFileToLuceneIndex(priroRoService.ConvertToIndexableDocument(currentDocument), fileText);
                                Interlocked.Increment(ref counter);
                                // Percent is the float ratio times 100, truncated: 615 of 1,230
                                // documents report 50.
                                ProgressDialog.Current.Report((int)((((float)counter) / documentCount) * 100), operationText);
                            }
                            catch
                            {
                            }
                        });
                    }
                };
                // Exceptions that escape the work action, such as from Count or GetAll, come back
                // as OperationFailed with Error rather than being thrown here.
                ProgressDialogResult progressDialogResult = ProgressDialog.Execute(operationText, progressDialogWorkAction, new ProgressDialogSettings(false, false, false));
                if (progressDialogResult.OperationFailed)
                {
                    MessageBox.Show("Ein Fehler ist beim WDC Index erstellen aufgetreten:\n" + progressDialogResult.Error, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                MessageBox.Show("WDC Indexierung erfolgreich durchgeführt.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        #endregion Commands

        /// <summary>
        /// Saved to the settings at once, but the running service only gets the new value at the
        /// next start, when it is copied into ServiceSettings.
        /// </summary>
        public Boolean VersioningEnabled
        {
            get
            {
                return Settings.Default.VersioningEnabled;
            }
            set
            {
                Settings.Default.VersioningEnabled = value;
                Settings.Default.Save();
                OnPropertyChanged("VersioningEnabled");
            }
        }

        public int MaxNumberOfVersions
        {
            get
            {
                return Settings.Default.MaxNumberOfVersions;
            }
            set
            {
                Settings.Default.MaxNumberOfVersions = value;
                Settings.Default.Save();
                OnPropertyChanged("MaxNumberOfVersions");
            }
        }

        #endregion Settings
    }
}
