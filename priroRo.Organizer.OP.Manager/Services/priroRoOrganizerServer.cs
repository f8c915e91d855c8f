using NLog;
using System;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading.Tasks;

namespace priroRo.Organizer.OP.Manager.Services
{
    public static class priroRoOrganizerServer
    {
        /// <summary>
        /// Static logger shared by all calls; the class holds no other state besides the fixed
        /// executable path.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Resolved against the manager's install folder, whatever the working directory.
        /// </summary>
        private static String serverExecutable = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"..\Server\priroRo.Organizer.OP.Server.exe");

        /// <summary>
        /// Checks if the server service is installed, independent of the path or executable name.
        /// </summary>
        public static Boolean IsInstalled
        {
            get
            {
                // Matches by exact, case-sensitive service name only, so a renamed or moved
                // executable still counts as installed.
                return ServiceController.GetServices().Any(serviceController => serviceController.ServiceName.Equals(@"priroRo.Organizer.OnPremise.Server"));
            }
        }

        public static Boolean IsRunning
        {
            get
            {
                if (IsInstalled)
                {
                    // Any status other than Stopped, including StartPending or StopPending, is
                    // reported as running.
                    using ServiceController sc = new ServiceController("priroRo.Organizer.OnPremise.Server");

                    if (sc.Status == ServiceControllerStatus.Stopped)
                    {
                        // Check for marker file, delete if exists, as stopped process doesn't do this
                        if (System.IO.File.Exists(App.Configuration.ServerRunningMarkerFilePath))
                        {
                            try
                            {
                                // A stopped server leaves its marker behind; removing it here
                                // keeps Start from returning before the new instance writes a
                                // fresh one.
                                System.IO.File.Delete(App.Configuration.ServerRunningMarkerFilePath);
                            }
                            catch (Exception)
                            {
                            }
                        }

                        return false;
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Installs the service using the server executable.
        /// </summary>
        /// <returns>Result of the operation.</returns>
        public static async Task Install()
        {
            await Task.Run(() =>
            {
                logger.Info("Installing Server using TopShelf");

                // UseShellExecute is required for a hidden window here; the call blocks the pool
                // thread until the installer exits, and its exit code is never checked.
                using Process process = Process.Start(new ProcessStartInfo(serverExecutable, "install --sudo") { UseShellExecute = true, WindowStyle = ProcessWindowStyle.Hidden });

                process.WaitForExit();
            });
        }

        public static async Task Start()
        {
            await Task.Run(() =>
            {
                logger.Info("Starting Server using TopShelf");

                using Process process = Process.Start(new ProcessStartInfo(serverExecutable, "start") { UseShellExecute = true, WindowStyle = ProcessWindowStyle.Hidden });
                process.WaitForExit();
            });

            // The start command returning does not mean the server is ready; readiness is
            // signalled only by the marker file.
            logger.Info("Waiting for marker file to appear");

            // Polls once per second; a service that failed to start or stopped before writing the
            // marker never will, so the start fails then.
            await Task.Factory.StartNew(() =>
            {
                // Wait until marker file exists before considering it successfully started
                while ((!System.IO.File.Exists(App.Configuration.ServerRunningMarkerFilePath)))
                {
                    if (!IsRunning)
                        throw new InvalidOperationException("The server stopped before it finished starting.");
                    System.Threading.Thread.Sleep(1000);
                }
            });
        }

        /// <summary>
        /// Stops the service using the server executable.
        /// </summary>
        /// <returns>Result of the operation.</returns>
        public static async Task Stop()
        {
            await Task.Run(() =>
            {
                logger.Info("Stopping Server using TopShelf");

                using Process process = Process.Start(new ProcessStartInfo(serverExecutable, "stop") { UseShellExecute = true, WindowStyle = ProcessWindowStyle.Hidden });
                process.WaitForExit();
            });
        }
    }
}
