/*
 * Drives the last page of a setup wizard: when the page activates it installs and starts the local
 * server, or stops an installed server when data is stored elsewhere, then saves the chosen
 * installation mode and, for local storage, restarts the server. Each step sets bool properties
 * that raise change notifications, so the view can show in-progress, done and failed states. A
 * failed step sets ConfigurationError, and the save is skipped. Finish and Close publish wizard
 * messages on the event aggregator; only Finish also announces that the application is configured.
 */
namespace priroRo.Organizer.OP.Manager.ViewModels
{
    using System.Threading;
    using System.Threading.Tasks;
    using Caliburn.Micro;
    using priroRo.Organizer.OP.Backup;
    using priroRo.Organizer.OP.Common;
    using priroRo.Organizer.OP.SQLiteDAL;
    using priroRo.Organizer.OP.Manager.Events;
    using priroRo.Organizer.OP.Manager.Models;
    using priroRo.Organizer.OP.Manager.Services;
    using System.Diagnostics;
    using System;

    /// <summary>
    /// Caliburn Screen whose activation does all the work; the public Finish and Close methods only
    /// publish messages.
    /// </summary>
    public class FinalizeConfigurationViewModel : Screen
    {
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Holds the user's earlier choices (storage location, number of computers, admin
        /// credentials); it is fetched from the IoC container in the constructor and is only read
        /// here.
        /// </summary>
        private readonly ConfigurationModel _model;
        /// <summary>
        /// In-progress flags (the "-ing" names) are set true when a step begins and cleared when it
        /// ends; the result flags below are only ever set true in this class, never reset.
        /// </summary>
        private bool _databaseInstalling;
        private bool _serverInstalling;
        private bool _serverStarting;
        private bool _savingConfiguration;
        private bool _databaseInstalled;
        private bool _databaseInstallFailed;
        private bool _serverInstalled;
        private bool _serverInstallFailed;
        private bool _serverStarted;
        private bool _serverStartFailed;
        private bool _configurationSaved;
        private bool _configurationError;
        private string _serverStatusText;

        private NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();


        public FinalizeConfigurationViewModel(IEventAggregator eventAggregator)
        {
            _model = IoC.Get<ConfigurationModel>();
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// Every settable property follows the same pattern: store the field, then raise
        /// PropertyChanged so bound view elements refresh.
        /// </summary>
        public bool DatabaseInstalling
        {
            get
            {
                return _databaseInstalling;
            }

            set
            {
                _databaseInstalling = value;
                NotifyOfPropertyChange(() => DatabaseInstalling);
            }
        }

        public bool ServerInstalling
        {
            get
            {
                return _serverInstalling;
            }

            set
            {
                _serverInstalling = value;
                NotifyOfPropertyChange(() => ServerInstalling);
            }
        }

        public bool ServerStarting
        {
            get
            {
                return _serverStarting;
            }

            set
            {
                _serverStarting = value;
                NotifyOfPropertyChange(() => ServerStarting);
            }
        }

        public bool SavingConfiguration
        {
            get
            {
                return _savingConfiguration;
            }

            set
            {
                _savingConfiguration = value;
                NotifyOfPropertyChange(() => SavingConfiguration);
            }
        }

        public bool DatabaseInstalled
        {
            get
            {
                return _databaseInstalled;
            }

            set
            {
                _databaseInstalled = value;
                NotifyOfPropertyChange(() => DatabaseInstalled);
            }
        }

        public bool DatabaseInstallFailed
        {
            get
            {
                return _databaseInstallFailed;
            }

            set
            {
                _databaseInstallFailed = value;
                NotifyOfPropertyChange(() => DatabaseInstallFailed);
            }
        }

        public bool ServerInstalled
        {
            get
            {
                return _serverInstalled;
            }

            set
            {
                _serverInstalled = value;
                NotifyOfPropertyChange(() => ServerInstalled);
            }
        }

        public bool ServerInstallFailed
        {
            get
            {
                return _serverInstallFailed;
            }

            set
            {
                _serverInstallFailed = value;
                NotifyOfPropertyChange(() => ServerInstallFailed);
            }
        }

        public bool ServerStarted
        {
            get
            {
                return _serverStarted;
            }

            set
            {
                _serverStarted = value;
                NotifyOfPropertyChange(() => ServerStarted);
            }
        }

        public bool ServerStartFailed
        {
            get
            {
                return _serverStartFailed;
            }

            set
            {
                _serverStartFailed = value;
                NotifyOfPropertyChange(() => ServerStartFailed);
            }
        }

        public bool ConfigurationSaved
        {
            get
            {
                return _configurationSaved;
            }

            set
            {
                _configurationSaved = value;
                NotifyOfPropertyChange(() => ConfigurationSaved);
                // FinishVisible has no field of its own, so its change notification has to be
                // raised whenever ConfigurationSaved changes.
                NotifyOfPropertyChange(() => FinishVisible);
            }
        }

        public bool FinishVisible
        {
            get
            {
                return ConfigurationSaved;
            }
        }

        /// <summary>
        /// Computed straight from the model and never announced as changed, so the view sees
        /// whatever the storage location is when it reads the binding.
        /// </summary>
        public bool InstallationStepsVisible
        {
            get
            {
                return _model.StorageLocation == DataStorageLocation.Local;
            }
        }

        /// <summary>
        /// Local storage always shows the server steps; otherwise they show only when a server is
        /// installed, matching the stop branch in OnActivateAsync. Example: remote storage with no
        /// server installed gives false.
        /// </summary>
        public bool ServerStatusStepsVisible
        {
            get
            {
                if(_model.StorageLocation != DataStorageLocation.Local)
                    return priroRoOrganizerServer.IsInstalled;

                return true;
            }
        }

        public bool ConfigurationError
        {
            get
            {
                return _configurationError;
            }

            set
            {
                _configurationError = value;
                NotifyOfPropertyChange(() => ConfigurationError);
            }
        }

        public string ServerStatusText
        {
            get
            {
                return _serverStatusText;
            }

            set
            {
                _serverStatusText = value;
                NotifyOfPropertyChange(() => ServerStatusText);
            }
        }

        /// <summary>
        /// Publishes two messages, the configured notice first, then the one that ends the wizard.
        /// </summary>
        public void Finish()
        {
            _eventAggregator.PublishOnUIThreadAsync(new ApplicationConfiguredMessage());
            _eventAggregator.PublishOnUIThreadAsync(new ConfigurationWizardFinishMessage());
        }

        /// <summary>
        /// Ends the wizard without publishing ApplicationConfiguredMessage.
        /// </summary>
        public void Close()
        {
            _eventAggregator.PublishOnUIThreadAsync(new ConfigurationWizardFinishMessage());
        }

        /// <summary>
        /// Example paths: Local runs install, then start (stop plus start), then save, then stop
        /// and start again; remote with a server installed runs stop, then save; remote with no
        /// server goes straight to save.
        /// </summary>
        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            // Runs the base Screen activation; its task is not awaited.
            Configure();

            // Starts true so the remote-without-server path reaches the save without any server
            // step.
            bool result = true;

            if(_model.StorageLocation == DataStorageLocation.Local)
            {
                ServerStatusText = "Starting Server";

                result = await InstallServer();

                // Start is attempted only after a successful install; a failed install has already
                // set ConfigurationError, and the save below is skipped.
                if(result)
                    result = await StartServer();
                
            } 
            else if (priroRoOrganizerServer.IsInstalled)
            {
                ServerStatusText = "Stopping Server";
                result = await StopServer();
            }

            // When a server step failed, nothing further happens; the page is left showing the
            // failure flags.
            if (result)
            {
                logger.Info("Saving Configuration.");

                SavingConfiguration = true;

                try
                {
                    // The synchronous database and file writes run on a thread-pool thread; any
                    // exception they throw resurfaces at this await and lands in the catch below.
                    await Task.Run(() => SaveConfiguration());

                    // restart any windows services just to be safe, since we don't always know
                    // if we modify configuration running as console when user is logged in.
                    if (_model.StorageLocation == DataStorageLocation.Local)
                    {
                        logger.Info("Stopping Server");

                        await priroRoOrganizerServer.Stop();

                        logger.Info("Starting Server");

                        await priroRoOrganizerServer.Start();
                    }

                    // Cleared in both the success path and the catch rather than in a finally
                    // block.
                    SavingConfiguration = false;

                    // Also makes FinishVisible true through the setter's second notification.
                    ConfigurationSaved = true;

                    logger.Info("Configuration saved successfully.");
                }
                catch(Exception e)
                {
                    logger.Error(e, "Failed to save configuration");

                    SavingConfiguration = false;
                    // A save failure has no step-specific flag; only the general error flag is
                    // raised.
                    ConfigurationError = true;
                }
            }
        }

        /// <summary>
        /// Reports progress through the ServerStarting/ServerStarted/ServerStartFailed flags, the
        /// same ones StartServer uses, so the view shows the stop as that step.
        /// </summary>
        private async Task<bool> StopServer()
        {
            try
            {
                ServerStarting = true;

                logger.Info("Stopping Server");

                await priroRoOrganizerServer.Stop();

                ServerStarted = true;

                logger.Info("Server stopped successfully");

                return true;
            }
            catch(Exception e)
            {
                logger.Error(e, "Failed to stop server");
                
                ServerStartFailed = true;
                ConfigurationError = true;

                return false;
            }
            finally
            {
                // Runs after either the return or the catch, so the in-progress flag drops even
                // when the failure flags have just been set.
                ServerStarting = false;
            }
        }

        /// <summary>
        /// Calls Stop before Start; a failure in either call lands in the same catch and marks the
        /// start step as failed.
        /// </summary>
        private async Task<bool> StartServer()
        {
            try
            {
                ServerStarting = true;

                logger.Info("Stopping Server");

                await priroRoOrganizerServer.Stop();

                logger.Info("Starting Server");

                await priroRoOrganizerServer.Start();

                ServerStarted = true;

                logger.Info("Server started successfully");

                return true;
            }
            catch(Exception e)
            {
                logger.Error(e, "Failed to start server");

                ServerStartFailed = true;
                ConfigurationError = true;

                return false;
            }
            finally
            {
                ServerStarting = false;
            }
        }

        /// <summary>
        /// Sets ServerInstalled only after Install completes without throwing; any exception is
        /// logged, sets both failure flags and returns false.
        /// </summary>
        private async Task<bool> InstallServer()
        {
            try
            {
                ServerInstalling = true;

                logger.Info("Installing Server");

                await priroRoOrganizerServer.Install();

                ServerInstalled = true;

                logger.Info("Server installed successfully");

                return true;
            }
            catch(Exception e)
            {
                logger.Error(e, "Server Install Failed");

                ServerInstallFailed = true;
                ConfigurationError = true;

                return false;
            }
            finally
            {
                ServerInstalling = false;
            }
            
        }

        /// <summary>
        /// Runs the three package installs on a thread-pool thread; a rejected exit code from any
        /// of them surfaces as an exception here and sets DatabaseInstallFailed and
        /// ConfigurationError.
        /// </summary>
        private async Task<bool> InstallLocalDB()
        {
            try
            {
                logger.Info("Installing LocalDB");

                DatabaseInstalling = true;

                await Task.Run(() => InstallLocalDB_Install());

                DatabaseInstalled = true;

                logger.Info("LocalDB installed successfully");

                return true;
            }
            catch(Exception e)
            {
                logger.Error(e, "LocalDB Install Failed");

                DatabaseInstallFailed = true;
                ConfigurationError = true;

                return false;
            }
            finally
            {
                DatabaseInstalling = false;
            }
        }

        /// <summary>
        /// Maps the wizard choices to a mode: a single computer gives SingleComputer whatever the
        /// storage location; several computers with local storage give MultiComputerClientServer;
        /// several computers with other storage give MultiComputerClient.
        /// </summary>
        private void SaveConfiguration()
        {
            if(_model.Computers == NumberOfComputers.Single)
            {
                App.Configuration.InstallationMode = InstallationMode.SingleComputer;               
            }
            else
            {
                if(_model.StorageLocation == DataStorageLocation.Local)
                {
                    // The admin user is created only for the multi-computer local setup, and only
                    // when a non-blank username was entered.
                    if(!string.IsNullOrWhiteSpace(_model.AdminUsername))
                    {
                        // The context is disposed by the using block; if SaveChanges throws, the
                        // mode is never assigned and Write below is not reached.
                        using(var context = new priroRoOrganizerContext())
                        {
                            context.Users.Add(new User() { Username = _model.AdminUsername, Password = _model.AdminPassword, IsAdministrator = true });
                            context.SaveChanges();
                        }
                    }

                    App.Configuration.InstallationMode = InstallationMode.MultiComputerClientServer;
                }
                else
                {
                    App.Configuration.InstallationMode = InstallationMode.MultiComputerClient;
                }
            }

            // Persists the configuration for all three modes; it runs after any database write
            // above.
            App.Configuration.Write();
        }

        /// <summary>
        /// Called first in OnActivateAsync so the base Screen activation happens before any install
        /// work begins.
        /// </summary>
        private void Configure()
        {
            base.OnActivateAsync(CancellationToken.None);
        }

        /// <summary>
        /// Installs three packages in a fixed order, waiting for each to exit before starting the
        /// next; the first rejected exit code throws, and the later packages are not run.
        /// </summary>
        private void InstallLocalDB_Install()
        {
            string fileName = @"SqlLocalDB_32.msi";
            // Is64BitOperatingSystem reflects the operating system, not the process, so a 32-bit
            // process on 64-bit Windows still picks the 64-bit package.
            if(Environment.Is64BitOperatingSystem)
            {
                fileName = @"SqlLocalDB_64.msi";
            }

            // The package is named by a relative path, so it has to be reachable from the current
            // directory; the arguments ask for a silent install with the license terms accepted.
            var psi = new ProcessStartInfo(fileName, @"/qn IACCEPTSQLLOCALDBLICENSETERMS=YES");
            // Shell execution lets the .msi file be opened by its registered handler instead of
            // being started as an executable.
            psi.UseShellExecute = true;
            psi.WindowStyle = ProcessWindowStyle.Hidden;

            var process = System.Diagnostics.Process.Start(psi);
            // Blocks this thread-pool thread until the installer exits, which is why the method
            // runs under Task.Run.
            process.WaitForExit();
            // 3010: installed, restart needed.
            if (process.ExitCode != 0 && process.ExitCode != 3010)
                throw new Exception(fileName + " failed with exit code " + process.ExitCode);

            logger.Info("Installing ODBC Driver");

            // The second package follows the same bitness choice and launch pattern as the first.
            fileName = @"msodbcsql_32.msi";
            if(Environment.Is64BitOperatingSystem)
            {
                fileName = @"msodbcsql_64.msi";
            }

            psi = new ProcessStartInfo(fileName, @"/qn IACCEPTMSODBCSQLLICENSETERMS=YES ADDLOCAL=ALL");
            psi.UseShellExecute = true;
            psi.WindowStyle = ProcessWindowStyle.Hidden;

            process = System.Diagnostics.Process.Start(psi);
            process.WaitForExit();
            // Uses the same acceptance rule as the first package: an exit code of 0 or 3010
            // passes, and any other, for example 1, throws with the file name and code.
            if (process.ExitCode != 0 && process.ExitCode != 3010)
                throw new Exception(fileName + " failed with exit code " + process.ExitCode);

            logger.Info("Installing SQL Command Line Utils");

            // The third package repeats the pattern; if it fails, the first two packages stay
            // installed.
            fileName = @"MsSqlCmdLnUtils_32.msi";
            if(Environment.Is64BitOperatingSystem)
            {
                fileName = @"MsSqlCmdLnUtils_64.msi";
            }

            psi = new ProcessStartInfo(fileName, @"/qn IACCEPTMSSQLCMDLNUTILSLICENSETERMS=YES");
            psi.UseShellExecute = true;
            psi.WindowStyle = ProcessWindowStyle.Hidden;

            process = System.Diagnostics.Process.Start(psi);
            process.WaitForExit();
            if (process.ExitCode != 0 && process.ExitCode != 3010)
                throw new Exception(fileName + " failed with exit code " + process.ExitCode);
        }
    }
}
