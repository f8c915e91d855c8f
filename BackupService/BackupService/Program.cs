/*
 * Runs the backup service as a process that is started with the process ID of a watched process as
 * its only argument. After the license check and a single-instance lock, it ties its own lifetime
 * to the watched process, starts a long-running scheduler loop in the background and keeps the
 * main thread in a one-second loop that publishes status and applies commands. Both loops and the
 * backup thread share the static flags and progress fields below: the backup thread writes them
 * and the main loop copies them into the status file.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using priroRo.Organizer.Backup;
using PriroRo.Organizer.Server.WindowsService;

namespace PriroRo.Organizer.Server.BackupService
{
    using System.ComponentModel;

    [LicenseProvider(typeof(LicenseProviders.LicenseStub))]
    class Program
    {
        private static OnlineBackupSettings onlineBackupSettings = OnlineBackupSettings.Instance;
        private static bool backupInProgress = false;
        private static bool restoreInProgress = false;
        private static int backupProgress = 0;
        private static string backupStatusMessage = string.Empty;

        private static Thread backupTask = null;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void Main(string[] args)
        {
            global::System.ComponentModel.LicenseManager.Validate(typeof(Program));

            // Without exactly one argument, or when another instance already holds the lock, Main
            // returns and the process ends.
            if (args.Length != 1)
            {
                return;
            }

            if (Settings.GetLock() == true)
            {
                // int.Parse throws on a non-numeric argument and GetProcessById throws when no
                // process has that ID, so startup stops at either point.
                int pid = int.Parse(args[0]);

                Process proc = Process.GetProcessById(pid);
                // Exited is raised only when EnableRaisingEvents is set; the handler exits this
                // process, so the service ends when the watched process ends.
                proc.EnableRaisingEvents = true;

                proc.Exited += new EventHandler(process_Exited);

                Task.Factory.StartNew(StartBackupLoop, TaskCreationOptions.LongRunning);
                StartProcessLoop();
            }
        }

        private static void StartProcessLoop()
        {
            while (true)
            {
                try
                {
                    // Status is written before the command is read, so each tick publishes the
                    // values as they stood before that tick's command takes effect.
                    new BackupStatus()
                    {
                        InProgress = backupInProgress,
                        RestoreInProgress = restoreInProgress,
                        Progress = backupProgress,
                        Message = backupStatusMessage
                    }.Save();

                    BackupCommand command = BackupCommand.Load();
                    switch (command.Command)
                    {
                        case Command.Start:
                            {
                                // Start is ignored while a backup thread is alive, so repeated
                                // Start commands do not run backups in parallel.
                                if (backupTask == null || !backupTask.IsAlive)
                                {
                                    StartBackup();
                                }
                            }
                            break;
                        case Command.Stop:
                            {
                                if (backupTask != null && backupTask.IsAlive)
                                {
                                    backupTask.Abort();
                                }
                            }
                            break;
                        case Command.RestoreStart:
                            {
                                // RestoreStart stops any running backup and then exits the whole
                                // service with code 0.
                                restoreInProgress = true;
                                if (backupTask != null && backupTask.IsAlive)
                                {
                                    backupTask.Abort();
                                }
                                Environment.Exit(0);
                            }
                            break;
                    }
                }
                catch { }

                // Any exception in a tick, such as a file that cannot be read, is swallowed, and
                // the loop tries again after one second.
                Thread.Sleep(1000);
            }
        }

        static void process_Exited(object sender, EventArgs e)
        {
            Environment.Exit(0);
        }

        private static string Email
        {
            get
            {
                return onlineBackupSettings.Email;
            }
        }

        private static string Password
        {
            get
            {
                // Passes the stored value, a fixed string and this computer's ID to
                // CipherUtility.Decrypt; when no password is stored, an empty string is returned
                // and the scheduler will not start a backup.
                if (!string.IsNullOrEmpty(onlineBackupSettings.Password))
                {
                    return CipherUtility.Decrypt<AesManaged>(onlineBackupSettings.Password, "priroRoOrganizer", ApplicationLicense.ComputerIdentificationNumber);
                }
                return string.Empty;
            }
        }

        private static void StartBackupLoop()
        {
            while (true)
            {
                try
                {
                    // The settings are fetched again on every pass, so the checks below use what
                    // Instance returns now rather than the value captured at startup.
                    onlineBackupSettings = OnlineBackupSettings.Instance;

                    // A scheduled run needs credentials, a nonzero frequency in hours, that many
                    // hours elapsed since LastSuccessfulRun, and no live backup thread. For
                    // example, with frequency 24 and a last run at 09:00, the first pass after
                    // 09:00 on the next day starts a backup.
                    if (!string.IsNullOrWhiteSpace(Password)
                        && !string.IsNullOrWhiteSpace(Email)
                        && onlineBackupSettings.BackupFrequency != 0
                        && DateTime.Now > onlineBackupSettings.LastSuccessfulRun.AddHours(onlineBackupSettings.BackupFrequency)
                        && (backupTask == null || !backupTask.IsAlive))
                    {
                        Thread oThd = StartBackup();
                        // Joining keeps the scheduler from starting overlapping backups; a manual
                        // start still running is waited for by the next minute's check.
                        oThd.Join(); // wait for backup operation to complete
                    }
                }
                catch { }
                Thread.Sleep(60000); // 1 minute
            }
        }

        /// <summary>
        /// The delegate is built on the first call and reused; each StartBackup call wraps it in a
        /// new Thread and stores that thread in backupTask, which both loops test with IsAlive.
        /// </summary>
        static ThreadStart BackupThread;

        private static Thread StartBackup()
        {
            if (BackupThread == null)
            {
                BackupThread = new ThreadStart(delegate
                {
                    try
                    {
                        onlineBackupSettings = OnlineBackupSettings.Instance;

                        // Once a restore has been requested, a thread started afterwards does
                        // nothing except reset backupInProgress.
                        if (!restoreInProgress)
                        {
                            backupInProgress = true;

                            OnlineBackup backup = new OnlineBackup(Email, Password);
                            // Each progress report from OnlineBackup overwrites the shared fields,
                            // which the main loop copies into the status file on its next tick.
                            backup.Start(delegate(int progress, string message)
                            {
                                backupProgress = progress;
                                backupStatusMessage = message;
                            });
                        }
                    }
                    catch { }
                    finally
                    {
                        // The flag is cleared in finally so that it also resets when the backup
                        // throws, and the published status does not stay at in-progress.
                        backupInProgress = false;
                    }
                });
            }

            backupTask = new Thread(BackupThread);
            backupTask.Start();

            return backupTask;
        }
    }
}
