/*
 * Runs the server. Start reads an XML settings file, checks that the database opens and that the
 * document store folder is writable, and copies the settings into the static ServiceSettings. It
 * then requires at least one user before opening a WCF host for priroRoService on the configured
 * IP and port. After that, a one-minute timer stops the service once the license turns Invalid. A
 * long-running background task also polls a backup lock every minute and launches a helper
 * process. A faulted host stops the service through the service controller, and Stop closes the
 * host, aborting it if Close throws.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml.Linq;
using PriroRo.Organizer.ServiceLibrary;
using System.Diagnostics;
using System.IO;
using System.Data.SqlClient;
using log4net;
using System.ServiceProcess;

namespace PriroRo.Organizer.Server.WindowsService
{
    class ServiceClass
    {
        ServiceHost serviceHost;
        private readonly ILog _log;
        /// <summary>
        /// Fires every 60000 ms once Start has completed, to re-check the license.
        /// </summary>
        private System.Timers.Timer _timer;

        #region Connection String
        /// <summary>
        /// Filled only by ValidateSettingsFile; the values are meaningful only after it has
        /// returned true.
        /// </summary>
        private string _IPAddress;
        private string _Port;
        private string _ConnectionString;
        private string _LocalPath;
        /// <summary>
        /// Defaults to true when the settings file has no versioning element, while
        /// _MaxNumberOfVersions defaults to 0 when its element is missing.
        /// </summary>
        private bool _VersioningEnabled;
        private int _MaxNumberOfVersions;
        #endregion

        private void FirstChanceHandler(object source, System.Runtime.ExceptionServices.FirstChanceExceptionEventArgs e)
        {
        }

        public void Start()
        {
            AppDomain.CurrentDomain.FirstChanceException +=
                new EventHandler<System.Runtime.ExceptionServices.FirstChanceExceptionEventArgs>(FirstChanceHandler);
            _log.Info(StringResources.StringLookup.GetString(284));

            // The short-circuit order matters: CheckDatabase needs the connection string and
            // CheckDocumentStore needs _LocalPath, both read by ValidateSettingsFile. The first
            // failing check skips the rest.
            if (!ValidateSettingsFile() || !CheckDatabase() || !CheckDocumentStore())
            {
                // A service that is still starting cannot be stopped through the service control
                // manager; failing the start ends it, and the reason is in the log.
                throw new InvalidOperationException("The service could not start; see the log.");
            }

            // ServiceSettings must be populated before any ServerDBContainer or priroRoService
            // instance is created, since they read these static values.
            ServiceSettings.DBConnectionString = ConnectionString;
            ServiceSettings.LocalPath = _LocalPath;
            ServiceSettings.VersioningEnabled = _VersioningEnabled;
            ServiceSettings.MaxNumberOfVersions = _MaxNumberOfVersions;
            using (var Context = new ServerDBContainer(ServiceSettings.EntityConnectionStringEx))
            {
                // An empty Users table fails the start even though the database itself is
                // reachable.
                if (Context.Users.Count() == 0)
                {
                    _log.Error(StringResources.StringLookup.GetString(354));
                    throw new InvalidOperationException("The service could not start; see the log.");
                }
            }

            // The base address joins the configured IP and port with three lookup strings. A
            // malformed value from the settings makes the Uri constructor or Open throw, which
            // fails the start.
            serviceHost = new ServiceHost(typeof(priroRoService),
                                                    new Uri(StringResources.StringLookup.GetString(612) + _IPAddress + StringResources.StringLookup.GetString(636) + _Port + StringResources.StringLookup.GetString(642)));

            // Subscribed before Open, so a fault at any later point aborts the host and stops the
            // service.
            serviceHost.Faulted += new EventHandler(serviceHost_Faulted);
            serviceHost.Open();


            _timer = new System.Timers.Timer();
            _timer.Elapsed += new System.Timers.ElapsedEventHandler(_timer_Elapsed);
            _timer.Interval = 60000;
            _timer.Start();

            // Started only after the host has opened, so the helper launch never happens for a
            // service that failed to start.
            StartBackupService();


            _log.Info(StringResources.StringLookup.GetString(672));
        }

        private void StartBackupService()
        {
            // LongRunning gives the endless loop its own thread instead of holding a pool thread.
            // The task has no cancellation and runs until the process exits.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    while (true)
                    {
                        try
                        {
                            // When the lock is obtained, the settings stream is closed before the
                            // helper is launched. Any exception from the lock calls is swallowed,
                            // and the loop simply tries again after the sleep.
                            bool locked = BackupService.Settings.GetLock();
                            if (locked)
                            {
                                BackupService.Settings.CloseStream();
                                _log.Info(StringResources.StringLookup.GetString(2754));
                                
                                using Process newProcess = new Process();
                                
                                try
                                {
                                    newProcess.StartInfo.UseShellExecute = false;
                                    newProcess.StartInfo.FileName = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), StringResources.StringLookup.GetString(2810));
                                    newProcess.StartInfo.CreateNoWindow = true;
                                    // The helper receives this process's id as its only argument,
                                    // e.g. "4312".
                                    newProcess.StartInfo.Arguments = Process.GetCurrentProcess().Id.ToString();

                                    newProcess.Start();
                                }
                                catch (Exception ex)
                                {
                                    _log.Error(StringResources.StringLookup.GetString(2892) + ex.ToString());
                                }
                                
                            }
                        }
                        catch { }
                        // Sleeps 60 seconds after every pass, whether or not the lock was taken or
                        // the launch failed.
                        System.Threading.Thread.Sleep(60000);
                    }

                }, System.Threading.Tasks.TaskCreationOptions.LongRunning);
        }

        void _timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Only Invalid stops the service; Trial and TrialAboutToExpire keep it running.
            if (ApplicationLicense.IsValidLicenseAvailable() == LicenseValidity.Invalid)
            {
                _log.Error(StringResources.StringLookup.GetString(730));
                StopService();
            }
        }



        /// <summary>
        /// Opens a connection and disposes it at once, purely to prove the server is reachable. The
        /// exception detail is not logged, only the fixed message.
        /// </summary>
        private bool CheckDatabase()
        {
            try
            {
                using (var sqlConnection = new System.Data.SqlClient.SqlConnection(ConnectionString))
                {
                    sqlConnection.Open();
                }
                return true;
            }
            catch (Exception)
            {
                _log.Error(StringResources.StringLookup.GetString(830));
                return false;
            }
        }

        private bool CheckDocumentStore()
        {
            try
            {

                // Proves write access by deleting any earlier probe file and creating a new empty
                // one, which is left in place. A failure logs the store path and the exception
                // message.
                string filePath = Path.Combine(_LocalPath, StringResources.StringLookup.GetString(1062));

                if (File.Exists(filePath))
                    File.Delete(filePath);

                FileStream fs = File.Open(filePath, FileMode.Create);
                fs.Close();
                return true;
            }
            catch (Exception ex)
            {
                _log.Error(StringResources.StringLookup.GetString(1102) + _LocalPath + StringResources.StringLookup.GetString(1254) + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Asks the service control manager to stop the service named by lookup 20 and waits up to
        /// 10 seconds. Any exception, including a timeout from WaitForStatus, is ignored.
        /// </summary>
        private void StopService()
        {
            using System.ServiceProcess.ServiceController ctl = new ServiceController(StringResources.StringLookup.GetString(20));

            try
            {
                TimeSpan timeOut = TimeSpan.FromMilliseconds(10000);
                _log.Info(StringResources.StringLookup.GetString(1378));
                ctl.Stop();
                ctl.WaitForStatus(ServiceControllerStatus.Stopped, timeOut);
            }
            catch
            {

            }
        }


        private string ConnectionString
        {
            get
            {
                // A missing, empty or whitespace-only connection element falls back to the lookup
                // default.
                if (string.IsNullOrWhiteSpace(_ConnectionString))
                    return StringResources.StringLookup.GetString(1444);

                return _ConnectionString;
            }
        }


        /// <summary>
        /// The path equals DataPath plus a file name. The IP, port and store elements are required,
        /// while connection, versioning and maximum versions are optional. A duplicated element
        /// makes SingleOrDefault throw, and a value such as "yes" fails Boolean.Parse; both land in
        /// the catch and return false.
        /// </summary>
        private bool ValidateSettingsFile()
        {
            string settingsFile = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), StringResources.StringLookup.GetString(0), StringResources.StringLookup.GetString(20), StringResources.StringLookup.GetString(1592));
            if (!File.Exists(settingsFile))
            {
                _log.Error(StringResources.StringLookup.GetString(1656) + settingsFile + StringResources.StringLookup.GetString(1762));
                return false;
            }
            try
            {
                XElement main = XElement.Load(settingsFile);

                XElement connectionElement = main.Elements(StringResources.StringLookup.GetString(1816)).SingleOrDefault();
                if (connectionElement != null)
                {
                    _ConnectionString = connectionElement.Value;
                }

                XElement IPElement = main.Elements(StringResources.StringLookup.GetString(1852)).SingleOrDefault();
                if (IPElement != null)
                {
                    _IPAddress = IPElement.Value;
                    _log.Info(StringResources.StringLookup.GetString(1874) + _IPAddress);
                }
                else
                {
                    _log.Error(StringResources.StringLookup.GetString(1902) + settingsFile + StringResources.StringLookup.GetString(1982));
                    return false;
                }

                XElement portElement = main.Elements(StringResources.StringLookup.GetString(2078)).SingleOrDefault();
                if (portElement != null)
                {
                    _Port = portElement.Value;
                    _log.Info(StringResources.StringLookup.GetString(2090) + _Port);
                }
                else
                {
                    _log.Error(StringResources.StringLookup.GetString(1902) + settingsFile + StringResources.StringLookup.GetString(2106));
                    return false;
                }


                XElement storeElement = main.Elements(StringResources.StringLookup.GetString(2192)).SingleOrDefault();
                if (storeElement != null)
                {
                    _LocalPath = storeElement.Value;
                    _log.Info(StringResources.StringLookup.GetString(2214) + _LocalPath);
                }
                else
                {
                    _log.Error(StringResources.StringLookup.GetString(1902) + settingsFile + StringResources.StringLookup.GetString(2250));
                    return false;
                }

                XElement versioningEnabledElement = main.Elements(StringResources.StringLookup.GetString(2348)).SingleOrDefault();
                if (versioningEnabledElement != null)
                {
                    _VersioningEnabled = Boolean.Parse(versioningEnabledElement.Value);
                    _log.Info(StringResources.StringLookup.GetString(2386) + _VersioningEnabled);

                }
                else
                    _VersioningEnabled = true;

                XElement maxNumberOfVersionsElement = main.Elements(StringResources.StringLookup.GetString(2430)).SingleOrDefault();
                if (maxNumberOfVersionsElement != null)
                {
                    _MaxNumberOfVersions = Int32.Parse(maxNumberOfVersionsElement.Value);
                    _log.Info(StringResources.StringLookup.GetString(2472) + _MaxNumberOfVersions);

                }
                else
                    _MaxNumberOfVersions = 0;
            }
            catch (Exception)
            {
                _log.Error(StringResources.StringLookup.GetString(1902) + settingsFile + StringResources.StringLookup.GetString(2532));
                return false;
            }

            return true;
        }

        void serviceHost_Faulted(object sender, EventArgs e)
        {
            // The host is aborted first, ignoring errors, so the fault is logged and the stop
            // requested even if Abort throws.
            try { serviceHost.Abort(); }
            catch { }

            _log.Error(StringResources.StringLookup.GetString(2586));
            StopService();
        }

        public void Stop()
        {
            // Close shuts the host down gracefully; if it throws, Abort tears it down without
            // waiting.
            try { serviceHost.Close(); }
            catch
            {
                try { serviceHost.Abort(); }
                catch { }
            }
            _log.Info(StringResources.StringLookup.GetString(672));
        }


        public ServiceClass()
        {
            // The logger is created here, before Topshelf calls Start, so every Start path can
            // log.
            _log = LogManager.GetLogger(typeof(ServiceClass));
        }
    }
}
