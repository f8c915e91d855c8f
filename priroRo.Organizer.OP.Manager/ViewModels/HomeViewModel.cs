/*
 * Backs the manager's home screen: it reports installation mode, server, recycle bin, search
 * index, users, audit logging and backup state, and runs the actions behind them. Most values are
 * read from App.Configuration, the database or the Hangfire monitor each time the view asks. After
 * each action, NotifyOfPropertyChange makes the view read those values again. Long jobs (server
 * restart, backup, restore) first set a "changing" flag so the view shows "Applying changes..."
 * and the Can* guards disable the buttons, then clear it. Event aggregator messages sent from
 * other dialogs trigger the same re-reads.
 */
using System.Threading;
using Caliburn.Micro;
using priroRo.Organizer.OP.Backup;
using priroRo.Organizer.OP.Common;
using priroRo.Organizer.OP.SQLiteDAL;
using priroRo.Organizer.OP.Manager.Views;
using priroRo.Organizer.OP.Search;
using PriroRo.Organizer.UserControls;
using Hangfire;
using Hangfire.Storage.SQLite;
using Hangfire.Storage;
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.Win32;
using NLog;
using LogManager = NLog.LogManager;
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Linq.Expressions;
using System.Net.NetworkInformation;
using System.Net;
using System.Net.Sockets;
using priroRo.Organizer.OP.Manager.Events;

namespace priroRo.Organizer.OP.Manager.ViewModels
{
    /// <summary>
    /// View model for the home screen, using Caliburn.Micro naming conventions: each public method
    /// is a view action, and a matching Can* property decides whether that action is enabled. The
    /// three IHandle interfaces let other view models ask it to refresh the recycle bin, search
    /// index or user figures.
    /// </summary>
    public class HomeViewModel : Caliburn.Micro.Screen, IHandle<RefreshRecycleBinMessage>, IHandle<RefreshSearchIndexMessage>, IHandle<RefreshUsersMessage>
    {
        private IWindowManager _windowManager;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Stays null when the server is not installed locally; every reader must check
        /// ServerInstalledLocally before using it.
        /// </summary>
        private IMonitoringApi _hangfireMonitor;
        /// <summary>
        /// The window manager opens the child dialogs, and the aggregator delivers refresh messages
        /// once Subscribe has run.
        /// </summary>
        public HomeViewModel(IWindowManager windowManager, IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _eventAggregator.Subscribe(this);
            _windowManager = windowManager;

            // Hangfire storage is pointed at the local SQLite job database only when this machine
            // hosts the server. A client-only install has no job store to monitor.
            if (ServerInstalledLocally)
            {
                GlobalConfiguration.Configuration.UseSQLiteStorage(App.Configuration.HangfireDatabaseFilePath);
                // The monitoring API is taken from the storage just configured, so this line must
                // stay after UseSQLiteStorage.
                _hangfireMonitor = JobStorage.Current.GetMonitoringApi();
            }
        }

        /// <summary>
        /// Refresh affected notificaions and values.
        /// </summary>
        public void RefreshAll()
        {
            // Screen.Refresh raises a change for every property, so each getter here runs again,
            // including the database-backed counts.
            Refresh();
        }

        /// <summary>
        /// Gets the current installation mode
        /// </summary>
        public string InstallationMode
        {
            get
            {
                // Any mode other than the three named ones, including an unset value, shows as
                // "Not Configured".
                switch (App.Configuration.InstallationMode)
                {
                    case Common.InstallationMode.SingleComputer:
                        return "Single Computer";
                    case Common.InstallationMode.MultiComputerClient:
                        return "Multi Computer - Client Only";
                    case Common.InstallationMode.MultiComputerClientServer:
                        return "Multi Computer - Server & Client";
                    default:
                        return "Not Configured";
                }
            }
        }

        /// <summary>
        /// Runs the configuration wizard so that the user can perform similar tasks again.
        /// </summary>
        public void Reconfigure()
        {
            // Modal; this call returns only after the wizard closes, and nothing on this screen is
            // refreshed afterwards.
            _windowManager.ShowDialog(IoC.Get<ConfigurationWizardViewModel>());
        }

        #region Client

        /// <summary>
        /// Starts the priroRo Organizer Client
        /// </summary>
        public void StartPriroRoOrganizer()
        {
            // The path is resolved against the manager's install folder, whatever the working
            // directory, so the launcher is expected in a sibling Client folder.
            Process.Start(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"..\Client\PriroRo.Organizer.Launcher.exe"));
        }

        /// <summary>
        /// Indicates if the client start can be started
        /// </summary>
        public bool CanStartPriroRoOrganizer
        {
            get
            {
                // A client-only install has no local server to wait for, so the client can always
                // be started. Every other mode, including an unconfigured one, needs the local
                // server to be running.
                if (App.Configuration.InstallationMode != Common.InstallationMode.MultiComputerClient)
                    return Services.priroRoOrganizerServer.IsRunning;
                else
                    return true;
            }
        }

        /// <summary>
        /// Gets the number of users configured in the system
        /// </summary>
        public string NumberOfUsers
        {
            get
            {
                // Only a client-and-server install counts users. Single computer shows a fixed
                // label, and client-only or unconfigured installs show nothing.
                switch (App.Configuration.InstallationMode)
                {
                    case Common.InstallationMode.SingleComputer:
                        return "Default User";
                    case Common.InstallationMode.MultiComputerClientServer:
                        // Opens a new database context on every read, so each RefreshUsersMessage
                        // costs one COUNT query.
                        using (var ctx = new priroRoOrganizerContext())
                        {
                            var count = ctx.Users.Count();
                            // For example, a count of 1 gives "1 user", and 3 gives "3 users"; 0
                            // gives "0 users".
                            return count == 1 ? "1 user" : string.Format("{0} users", count);
                        }
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating if this is a mutli user installation
        /// </summary>
        public bool MultiUser
        {
            get
            {
                var mode = App.Configuration.InstallationMode;
                // Every mode except SingleComputer counts as multi-user, including an unconfigured
                // install.
                switch (mode)
                {
                    case Common.InstallationMode.SingleComputer:
                        return false;
                    default:
                        return true;
                }
            }
        }

        #endregion

        #region Versioning

        /// <summary>
        /// Gets a string indicating if versioning is disabled
        /// </summary>
        public string VersioningStatus
        {
            get
            {
                // The pending flag is checked first, so "Applying changes..." wins over the stored
                // setting while a restart is in progress.
                if (VersioningStatusChanging)
                    return "Applying changes...";
                else if (App.Configuration.VersioningEnabled)
                    return "Enabled";
                else
                    return "Disabled";
            }
        }

        /// <summary>
        /// Gets the text on the change versioning status button
        /// </summary>
        public string ChangeVersioningStatusButtonText
        {
            get
            {
                if (App.Configuration.VersioningEnabled)
                    return "Disable";
                else
                    return "Enable";
            }
        }

        /// <summary>
        /// True from the moment the user confirms a versioning change until the server restart
        /// finishes.
        /// </summary>
        private bool _versioningStatusChanging = false;
        /// <summary>
        /// Indicates if a versioning status change it pending
        /// </summary>
        public bool VersioningStatusChanging
        {
            get { return _versioningStatusChanging; }
            set
            {
                // The setter notifies the status text and the guard as well, because both are
                // computed from this flag and the view would otherwise show stale values.
                _versioningStatusChanging = value;
                NotifyOfPropertyChange(() => VersioningStatusChanging);
                NotifyOfPropertyChange(() => VersioningStatus);
                NotifyOfPropertyChange(() => CanChangeVersioningStatus);
            }
        }

        /// <summary>
        /// Changes the versioning status
        /// </summary>
        public async void ChangeVersioningStatus()
        {
            // Returns without doing anything unless the user answers Yes. Being async void, the UI
            // thread is released during the server stop and start.
            if (MessageBox.Show("Changing this setting requires priroRo Organizer server to be restarted. All open priroRo Organizer clients will be disconnected.\r\nDo you want to continue?", "Restart Required", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Set before the restart so the button is disabled and the status reads "Applying
                // changes..." for the whole operation.
                VersioningStatusChanging = true;
                App.Configuration.VersioningEnabled = !App.Configuration.VersioningEnabled;
                // The flipped value is saved to the configuration before the server restarts, so
                // the restarted server can read the new value.
                App.Configuration.Write();
                // Stop must finish before Start; the two awaits make the restart happen in that
                // order.
                await Services.priroRoOrganizerServer.Stop();
                await Services.priroRoOrganizerServer.Start();
                VersioningStatusChanging = false;
                // The button text comes from the stored setting, not from the pending flag, so the
                // flag setter does not raise it and it is raised here once the change is complete.
                NotifyOfPropertyChange(() => ChangeVersioningStatusButtonText);
            }
        }

        /// <summary>
        /// Indicates if the user can change the versioning status
        /// </summary>
        public bool CanChangeVersioningStatus
        {
            get { return !VersioningStatusChanging; }
        }
        #endregion

        #region Data
        /// <summary>
        /// Gets the location where data files are stored.
        /// </summary>
        public string StorageLocation
        {
            get { return App.Configuration.ApplicationDataDirectoryPath; }
        }

        #region Server
        /// <summary>
        /// Gets the server address
        /// </summary>
        /// <value>
        /// The server address.
        /// </value>
        public string ServerAddress
        {
            get
            {
                // While a start or stop is running, the address is replaced by a progress text;
                // StartingOrStoppingServer raises this property on every change.
                if (StartingOrStoppingServer)
                    return "Applying Changes...";
                if (Services.priroRoOrganizerServer.IsRunning)
                {
                    if (App.Configuration.InstallationMode == Common.InstallationMode.SingleComputer)
                    {
                        // Port 5610 is fixed in this getter. A single-computer install is reached
                        // only through localhost, while other modes show the LAN address that
                        // clients must use.
                        return @"http://localhost:5610";
                    }
                    else
                    {
                        return @"http://" + getLocalIP() + ":5610";
                    }
                }
                else
                    return "Not Started";
            }
        }

        private string getLocalIP()
        {
            string result = "?";

            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Builds the IPv4 gateways of all interfaces that are up. The query is lazy and
                // runs again on every FirstOrDefault and First call below.
                var myGateway = NetworkInterface.GetAllNetworkInterfaces()
                                                .SelectMany(nics => nics.GetIPProperties().GatewayAddresses, (nics, props) => new { nics, props })
                                                .Where(b => b.nics.OperationalStatus == OperationalStatus.Up && b.props.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                                                .Select(b => b.props.Address.ToString());
                if (myGateway.FirstOrDefault() != null)
                {
                    foreach (var ip in nic.GetIPProperties().UnicastAddresses)
                    {
                        // Cutting at the last dot drops the gateway's final octet. The result ==
                        // "?" check keeps the first match found across all interfaces.
                        if (ip.Address.ToString().Contains(myGateway.First().Remove(myGateway.First().LastIndexOf("."))) && result == "?")
                        {
                            result = ip.Address.ToString();
                        }
                    }
                }
            }

            return result;
        }

        private string GetComputer_LanIP()
        {
            String strHostName = Dns.GetHostName();
            IPHostEntry ipEntry = Dns.GetHostEntry(strHostName);
            foreach (IPAddress addr in ipEntry.AddressList)
            {
                AddressFamily addrFamily = addr.AddressFamily;
                if (addrFamily.ToString() == "InterNetwork")
                {
                    return addr.ToString();
                }
            }
            return "-";
        }

        public string ServerActionButtonText
        {
            get
            {
                if (Services.priroRoOrganizerServer.IsRunning)
                    return "Stop Server";
                else
                    return "Start Server";
            }
        }

        /// <summary>
        /// Starts/Stops the server
        /// </summary>
        public async Task StartStopServer()
        {
            // The flag disables the button and swaps the address text before any await, so a
            // second click cannot start another start or stop.
            StartingOrStoppingServer = true;

            if (Services.priroRoOrganizerServer.IsRunning)
            {
                await Services.priroRoOrganizerServer.Stop();
            }
            else
            {
                await Services.priroRoOrganizerServer.Start();
            }
            StartingOrStoppingServer = false;
            // These two read IsRunning directly and the flag setter does not raise them, so they
            // are refreshed here after the state has changed.
            NotifyOfPropertyChange(() => ServerActionButtonText);
            NotifyOfPropertyChange(() => CanStartPriroRoOrganizer);
        }

        public bool CanStartStopServer
        {
            get { return !StartingOrStoppingServer; }
        }

        private bool _startingOrStoppingServer;
        /// <summary>
        /// Indicates if the server is starting or stopping
        /// </summary>
        public bool StartingOrStoppingServer
        {
            get { return _startingOrStoppingServer; }
            set
            {
                // ServerAddress and CanStartStopServer both depend on this flag, so both are
                // notified on every change.
                _startingOrStoppingServer = value;
                NotifyOfPropertyChange(() => ServerAddress);
                NotifyOfPropertyChange(() => CanStartStopServer);
            }
        }

        /// <summary>
        /// Indicates of the server is installed locally or not.
        /// </summary>
        public bool ServerInstalledLocally
        {
            get
            {
                // Lists the modes that host the server on this machine. The constructor and the
                // recycle bin and search index getters depend on this to decide whether local
                // storage exists.
                switch (App.Configuration.InstallationMode)
                {
                    case Common.InstallationMode.SingleComputer:
                    case Common.InstallationMode.MultiComputerClientServer:
                        return true;
                    case Common.InstallationMode.MultiComputerClient:
                        return false;
                    default:
                        return false;
                }
            }
        }

        #endregion

        #region Recycle Bin

        private int _numberOfDocumentsInRecycleBin;
        /// <summary>
        /// Gets or sets the number of documents in the recycle bin
        /// </summary>
        public int NumberOfDocumentsInRecycleBin
        {
            // Callers do not set this directly. It is updated as a side effect each time
            // RecycleBinStatus is read.
            get { return _numberOfDocumentsInRecycleBin; }
            set
            {
                // Both guards are computed from the count, so changing it re-enables or disables
                // the restore and empty buttons.
                _numberOfDocumentsInRecycleBin = value;
                NotifyOfPropertyChange(() => CanRestoreDocuments);
                NotifyOfPropertyChange(() => CanEmptyRecycleBin);
            }
        }

        /// <summary>
        /// Reading this property queries the database and updates NumberOfDocumentsInRecycleBin.
        /// The restore and empty buttons therefore change state only after the view reads this
        /// text.
        /// </summary>
        public string RecycleBinStatus
        {
            get
            {
                if (!ServerInstalledLocally)
                    return string.Empty;
                using (var ctx = new priroRoOrganizerContext())
                {
                    // Counts documents marked IsDeleted. For example, 0 gives "No Documents", 1
                    // gives "1 Document" and 4 gives "4 Documents".
                    NumberOfDocumentsInRecycleBin = ctx.Documents.Count(d => d.IsDeleted == true);
                    if (NumberOfDocumentsInRecycleBin == 0)
                        return "No Documents";
                    else if (NumberOfDocumentsInRecycleBin == 1)
                        return "1 Document";
                    else
                        return string.Format("{0} Documents", NumberOfDocumentsInRecycleBin);
                }
            }
        }

        /// <summary>
        /// Opens a search dialog that allows the user to locate and restore a previously deleted documents
        /// </summary>
        public void RestoreDocuments()
        {
            _windowManager.ShowDialog(IoC.Get<RecycleBinViewModel>());
        }

        /// <summary>
        /// Indicates if the user can restore documents
        /// </summary>
        public bool CanRestoreDocuments
        {
            get
            {
                return NumberOfDocumentsInRecycleBin > 0;
            }
        }

        /// <summary>
        /// Permanently deletes all documents in the recycle bin
        /// </summary>
        public void EmptyRecycleBin()
        {
            // The wording uses the count from the last status read. For example, a count of 3 asks
            // about "these 3 documents".
            if (MessageBox.Show("Are you sure you want to premanently delete " + (NumberOfDocumentsInRecycleBin == 1 ? "this document?" : "these " + NumberOfDocumentsInRecycleBin + " documents?"), NumberOfDocumentsInRecycleBin == 1 ? "Delete Document" : "Delete Muliple Documents", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                using (var ctx = new priroRoOrganizerContext())
                {
                    // ToList loads the deleted documents before the loop starts, so removing rows
                    // and saving inside the loop does not change the query being iterated.
                    foreach (var doc in ctx.Documents.Where(d => d.IsDeleted == true).ToList())
                    {
                        foreach (var version in ctx.DocumentVersions.Where(v => v.DocumentId == doc.DocumentId).ToList())
                        {
                            //delete physical version
                            string localPath = System.IO.Path.Combine(App.Configuration.DocumentDirectoryPath, version.FileName);
                            // Version files that are already gone are skipped, so a missing file
                            // does not stop the rest of the removal.
                            if (System.IO.File.Exists(localPath))
                            {
                                System.IO.File.Delete(localPath);
                            }
                        }
                        // Files are deleted before the row is removed, and changes are saved once
                        // per document. If a later document fails, the earlier ones stay deleted.
                        ctx.Documents.Remove(doc);
                        ctx.SaveChanges();
                    }
                }
            }

            // Runs whether or not the user confirmed. The getter recounts the deleted documents,
            // which also updates the count and both guards.
            NotifyOfPropertyChange(() => RecycleBinStatus);
        }

        /// <summary>
        /// Indicates if the user can permanently delete the documents in the recycle bin
        /// </summary>
        public bool CanEmptyRecycleBin
        {
            get
            {
                return NumberOfDocumentsInRecycleBin > 0;
            }
        }

        #endregion

        #region Search Index

        /// <summary>
        /// Sent by other dialogs, such as the recycle bin, after they change deleted documents.
        /// Raising the status makes the view re-query the count.
        /// </summary>
        public async Task HandleAsync(RefreshRecycleBinMessage message, CancellationToken cancellationToken)
        {
            NotifyOfPropertyChange(() => RecycleBinStatus);
        }

        /// <summary>
        /// Shows how many jobs wait in the search queue of the local Hangfire store, or nothing
        /// when the server is not local.
        /// </summary>
        public string SearchIndexStatus
        {
            get
            {
                if (!ServerInstalledLocally)
                    return string.Empty;

                // Safe only because the ServerInstalledLocally check above matches the constructor
                // condition that creates the monitor.
                var docsToIndex = _hangfireMonitor.EnqueuedCount(SearchIndexHelper.SEARCH_QUEUE);

                if (docsToIndex == 0)
                    return "Search Index Up-to-date";
                else
                    return string.Format("{0} Documents Pending", docsToIndex);
            }
        }

        /// <summary>
        /// Rebuilds the search index
        /// </summary>
        public void RebuildSearchIndex()
        {
            // The rebuild dialog opens only after a Yes answer; the status refreshes when a
            // RefreshSearchIndexMessage arrives.
            if (MessageBox.Show("Are you sure you want to rebuild the search index? This operation could take a long time.", "Rebuild Search Index", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                _windowManager.ShowDialog(IoC.Get<RebuildSearchIndexViewModel>());
        }

        /// <summary>
        /// Raising SearchIndexStatus makes the view ask Hangfire again for the queued count.
        /// </summary>
        public async Task HandleAsync(RefreshSearchIndexMessage message, CancellationToken cancellationToken)
        {
            NotifyOfPropertyChange(() => SearchIndexStatus);
        }

        #endregion

        #region Users

        /// <summary>
        /// Shows the users dialog
        /// </summary>
        public void ManageUsers()
        {
            _windowManager.ShowDialog(IoC.Get<UsersViewModel>());
        }

        /// <summary>
        /// Re-reading NumberOfUsers runs the user count query again.
        /// </summary>
        public async Task HandleAsync(RefreshUsersMessage message, CancellationToken cancellationToken)
        {
            NotifyOfPropertyChange(() => NumberOfUsers);
        }

        #endregion

        #region Audit Logging

        /// <summary>
        /// Mirrors VersioningStatus for the audit logging setting, with the pending flag taking
        /// priority over the stored value.
        /// </summary>
        public string AuditLoggingStatus
        {
            get
            {
                if (AuditLoggingStatusChanging)
                    return "Applying changes...";
                else if (App.Configuration.AuditLoggingEnabled)
                    return "Enabled";
                else
                    return "Disabled";
            }
        }

        public string ChangeAuditLoggingStatusButtonText
        {
            get
            {
                if (App.Configuration.AuditLoggingEnabled)
                    return "Disable";
                else
                    return "Enable";
            }
        }

        /// <summary>
        /// True while an audit logging change and the server restart it needs are in progress.
        /// </summary>
        private bool _auditLoggingStatusChanging = false;
        /// <summary>
        /// Indicates if an Audit Logging status change it pending
        /// </summary>
        public bool AuditLoggingStatusChanging
        {
            get { return _auditLoggingStatusChanging; }
            set
            {
                _auditLoggingStatusChanging = value;
                NotifyOfPropertyChange(() => AuditLoggingStatusChanging);
                NotifyOfPropertyChange(() => AuditLoggingStatus);
                NotifyOfPropertyChange(() => CanChangeAuditLoggingStatus);
            }
        }

        /// <summary>
        /// Changes the Audit Logging status
        /// </summary>
        public async void ChangeAuditLoggingStatus()
        {
            // Same steps as ChangeVersioningStatus: confirm, set the flag, flip and save the
            // setting, restart the server, then clear the flag. Only the setting and the flag
            // differ.
            if (MessageBox.Show("Changing this setting requires priroRo Organizer server to be restarted. All open priroRo Organizer clients will be disconnected.\r\nDo you want to continue?", "Restart Required", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                AuditLoggingStatusChanging = true;
                App.Configuration.AuditLoggingEnabled = !App.Configuration.AuditLoggingEnabled;
                App.Configuration.Write();
                await Services.priroRoOrganizerServer.Stop();
                await Services.priroRoOrganizerServer.Start();
                AuditLoggingStatusChanging = false;
                // The button text follows the saved setting and is not raised by the flag setter,
                // so it is refreshed here.
                NotifyOfPropertyChange(() => ChangeAuditLoggingStatusButtonText);
            }
        }

        /// <summary>
        /// Indicates if the user can change the Audit Logging status
        /// </summary>
        public bool CanChangeAuditLoggingStatus
        {
            get { return !AuditLoggingStatusChanging; }
        }
        #endregion
        #endregion

        #region Backup & Restore
        /// <summary>
        /// Gets the text for the Configure Backup button
        /// </summary>
        public string ConfigureBackupButtonText
        {
            get
            {
                // An unknown backup mode gives an empty caption.
                switch (App.Configuration.BackupMode)
                {
                    case BackupMode.NotConfigured:
                        return "Configure Backup";
                    case BackupMode.AutomaticOffSite:
                        return "Automatic Off-Site Backup";
                    case BackupMode.Manual:
                        return "Manual Backup";
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// Shows the backup configuration window
        /// </summary>
        public void ConfigureBackup()
        {
            _windowManager.ShowDialog(IoC.Get<BackupConfigurationViewModel>());
        }

        /// <summary>
        /// Gets a value indicating if manual backup has been configured
        /// </summary>
        public bool IsBackupManual
        {
            get
            {
                if (App.Configuration.BackupMode == BackupMode.Manual)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Gets a value indicating if automatic off-site backup has been configured
        /// </summary>
        public bool IsBackupAutomaticOffSite
        {
            get
            {
                if (App.Configuration.BackupMode == BackupMode.AutomaticOffSite)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Gets the timestamp of the last time and backup was created
        /// </summary>
        public string LastBackup
        {
            get
            {
                // LastBackupCreated is nullable; null means no backup has been recorded. Otherwise
                // the value is formatted with the current culture's default date and time format.
                if (App.Configuration.LastBackupCreated == null)
                    return "No Backups Created";
                else
                    return App.Configuration.LastBackupCreated.Value.ToString();
            }
        }

        /// <summary>
        /// Gets the last backup error from the configuration file.
        /// </summary>
        public string LastBackupError
        {
            get
            {
                return App.Configuration.LastBackupError;
            }
        }

        /// <summary>
        /// Creates a manual backup
        /// </summary>
        public void CreateManualBackup()
        {
            // The folder picker starts in the user's Documents folder, and the chosen folder path
            // becomes the backup destination.
            var cofd = new CommonOpenFileDialog();
            cofd.Title = "Select a folder where you would like to backup priroRo Organizer data.";
            cofd.IsFolderPicker = true;
            cofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            if (cofd.ShowDialog() == CommonFileDialogResult.Ok)
            {
                string databaseBackupLocation = cofd.FileName;

                // The lambda runs under the progress dialog, and the result shows whether the user
                // cancelled or whether the job threw.
                ProgressDialogResult r = ProgressDialog.Execute("Performing backup. Please wait...",
                                                () =>
                                                {
                                                    var backup = new priroRoOrganizerBackup(new LocalBackupStorageProvider(databaseBackupLocation));
                                                    backup.Start((progress) =>
                                                    {
                                                        LogManager.GetLogger("ManualBackup").Info(progress);
                                                        // Each progress message is logged and then passed to
                                                        // the dialog, which can also stop the backup at this
                                                        // point if the user has cancelled.
                                                        ProgressDialog.Current.ReportWithCancellationCheck(progress);
                                                    });
                                                }, new ProgressDialogSettings(true, true, true));


                // Cancellation is checked before failure, so a cancelled backup shows only the
                // warning.
                if (r.Cancelled)
                {
                    MessageBox.Show("Backup Cancelled by User.", "Backup", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // On failure the configuration is not re-read and LastBackup keeps its old value.
                if (r.OperationFailed)
                {
                    MessageBox.Show("Backup Failed: " + r.Error, "Backup Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // reload configuration
                App.Configuration.Read();
                MessageBox.Show("Backup completed successfully", "Backup Success", MessageBoxButton.OK, MessageBoxImage.Information);
                // LastBackup reads App.Configuration, which was re-read from disk above, so the
                // time of the backup just made can now appear.
                NotifyOfPropertyChange(() => LastBackup);
            }
        }

        /// <summary>
        /// Restores a manual backup previously created with the priroRo Organizer Backup service.
        /// </summary>
        public void RestoreManualBackup()
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "priroRo Organizer Backup Files (*.eobx)|*.eobx;";
            ofd.Title = "Select priroRo Organizer Backup file to restore.";
            ofd.CheckFileExists = true;

            var result = ofd.ShowDialog();
            if (result == true)
            {
                // The backup file is read as XML on the UI thread before the user confirms. Its
                // BackupInformation table must have at least one row, because First throws on an
                // empty one.
                BackupDataSet ds = new BackupDataSet();
                ds.ReadXml(ofd.FileName);
                // The date and time in the prompt come from the backup's first information row,
                // formatted in long form for the current culture.
                if (MessageBox.Show(string.Format("Do you want to restore priroRo Organizer data from backup created on {0} at {1}?", 
                                                    ds.BackupInformation.First().DateAndTime.ToLongDateString(),
                                                    ds.BackupInformation.First().DateAndTime.ToLongTimeString()), "Restore Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question)== MessageBoxResult.Yes)
                {
                    // Restoring and queuing the index jobs run under one progress dialog, so a
                    // failure in either shows up in r.
                    var r = ProgressDialog.Execute("Restoring backup. Please wait...",
                                                   () =>
                                                   {
                                                       var restore = new priroRoOrganizerRestore(new LocalRestoreStorageProvider(ofd.FileName));
                                                       restore.Start((progress) => 
                                                       {
                                                           LogManager.GetLogger("ManualRestore").Info(progress);
                                                           ProgressDialog.Current.ReportWithCancellationCheck(progress);
                                                       });
                                                       // After the data is replaced, every restored
                                                       // document is queued for indexing again.
                                                       ProgressDialog.Current.Report("Rebuilding Search Index");
                                                       using (var ctx = new priroRoOrganizerContext())
                                                       {
                                                           // ToList loads all documents before any job is
                                                           // queued. One job per document means the pending
                                                           // count in SearchIndexStatus can be large right
                                                           // after a restore.
                                                           foreach (var doc in ctx.Documents.ToList())
                                                           {
                                                               // The lambda is stored by Hangfire as a job with
                                                               // doc.DocumentId as its argument, so each job indexes the
                                                               // document from its own iteration.
                                                               Hangfire.BackgroundJob.Enqueue(() => SearchIndexHelper.IndexDocument(doc.DocumentId));
                                                           }
                                                       }

                                                   }, new ProgressDialogSettings(true, false, true));

                    // Only failure is checked here; any other outcome leads to the success message
                    // below.
                    if (r.OperationFailed)
                    {
                        MessageBox.Show("Restore Failed: " + r.Error, "Restore Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    MessageBox.Show("Restore completed successfully", "Restore Success", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        /// <summary>
        /// Restores an off-site backup
        /// </summary>
        public void RestoreOffSiteBackup()
        {
            // Starts as an empty list and is replaced inside the lambda. When the lookup succeeds,
            // the selection dialog gets the returned list.
            List<AvailableBackup> availableBackups = new List<AvailableBackup>();
            var r = ProgressDialog.Execute("Retrieving available backups. Please wait...",
                () =>
                {
                    // Uses the off-site credentials stored in the configuration for the lookup.
                    availableBackups = OffSiteBackupService.GetAvailableBackups(App.Configuration.BackupUserName, App.Configuration.BackupPassword);
                }, new ProgressDialogSettings(false, false, true));

            // If the lookup fails, no selection dialog appears and nothing is restored.
            if (r.OperationFailed)
            {
                MessageBox.Show("Restore Failed: " + r.Error, "Restore Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // A new view model is built with the retrieved list. Its SelectedAvailableBackup is
            // read after the dialog closes.
            SelectOffSiteBackupViewModel viewModel = new SelectOffSiteBackupViewModel(availableBackups);
            var result = _windowManager.ShowDialog(viewModel);
            // ShowDialog returns a nullable bool, so both false and null (dialog closed without a
            // choice) skip the restore.
            if (result == true)
            {
                var rr = ProgressDialog.Execute("Restoring backup. Please wait...",
                                                () =>
                                                {
                                                    // The selected backup's name, together with the
                                                    // stored credentials, tells the off-site provider
                                                    // which backup to fetch.
                                                    var restore = new priroRoOrganizerRestore(new OffSiteRestoreStorageProvider(App.Configuration.BackupUserName, App.Configuration.BackupPassword, viewModel.SelectedAvailableBackup.Name));
                                                    restore.Start((progress) => 
                                                    {
                                                        LogManager.GetLogger("OffSiteRestore").Info(progress);
                                                        ProgressDialog.Current.ReportWithCancellationCheck(progress);
                                                    });
                                                    // As with the file restore, every document is queued
                                                    // for indexing after the data has been restored.
                                                    ProgressDialog.Current.Report("Rebuilding Search Index");
                                                    using (var ctx = new priroRoOrganizerContext())
                                                    {
                                                        foreach (var doc in ctx.Documents.ToList())
                                                        {
                                                            // Enqueue stores the expression as a job that
                                                            // Hangfire runs later, so the dialog can close
                                                            // before indexing has finished.
                                                            Hangfire.BackgroundJob.Enqueue(() => SearchIndexHelper.IndexDocument(doc.DocumentId));
                                                        }
                                                    }
                                                }, new ProgressDialogSettings(true, false, true));

                // Failure in either the restore or the queuing shows the error and skips the
                // success message.
                if (rr.OperationFailed)
                {
                    MessageBox.Show("Restore Failed: " + rr.Error, "Restore Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                MessageBox.Show("Restore completed successfully", "Restore Success", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        #endregion
    }
}
