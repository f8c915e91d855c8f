/*
 * Drives the backup screen: local backups into a chosen folder, online backup credentials and
 * schedule, and starting or stopping online backups. Online backups are not run here. Start and
 * stop requests are saved as BackupCommand objects, and a one-second timer reads BackupStatus back
 * to update the progress text and command states. A background loop started by the constructor
 * tries every minute to take the Settings lock and, when it gets it, launches BackupService.exe
 * from this assembly's folder. Email and interval changes are saved at once, while the password is
 * held in plain form and saved encrypted only after it validates.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using priroRo.Organizer.Backup;
using PriroRo.Organizer.Server.BackupService;
using PriroRo.Organizer.Server.Code;
using PriroRo.Organizer.Server.Commands;
using PriroRo.Organizer.UserControls;
using NLog;

namespace PriroRo.Organizer.Server.ViewModels
{
    public class BackupViewModel : ViewModelBase
    {
        /// <summary>
        /// Reassigned from OnlineBackupSettings.Instance on every timer tick, so the last-run and
        /// last-error properties follow whatever that instance holds.
        /// </summary>
        private OnlineBackupSettings onlineBackupSettings;
        private Logger _log = LogManager.GetLogger("BackupService");
        /// <summary>
        /// Raises Elapsed on a thread-pool thread once a second for the life of this view model;
        /// TimerElapsed handles each tick.
        /// </summary>
        private System.Timers.Timer refreshUITimer;

        #region Constructor

        public BackupViewModel()
        {
            onlineBackupSettings = OnlineBackupSettings.Instance;
            // Starts as an empty string so the Password binding and the CanExecute checks see
            // empty text, not null, when no password is stored.
            plainPassword = "";
            onlineBackupStatus = string.Empty;

            refreshUITimer = new System.Timers.Timer(1000);
            refreshUITimer.Elapsed += new ElapsedEventHandler(TimerElapsed);
            refreshUITimer.Start();

            StartBackupService();

            // The stored value is the encrypted form written by SavePassword. It is decrypted with
            // the same fixed string and this computer's identification number that SavePassword
            // uses for encryption.
            if (!string.IsNullOrEmpty(onlineBackupSettings.Password))
            {
                plainPassword = CipherUtility.Decrypt<AesManaged>(onlineBackupSettings.Password, "priroRoOrganizer", WindowsService.ApplicationLicense.ComputerIdentificationNumber);
            }
        }

        #endregion

        #region Background Services

        /// <summary>
        /// Each pass sleeps 60 seconds whatever happened, so a refused lock or a launch error is
        /// retried a minute later. Exceptions outside the launch itself are dropped without
        /// logging, and the loop keeps running.
        /// </summary>
        private void StartBackupService()
        {
            Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    try
                    {
                        var lockTaken = Settings.GetLock();
                        if (lockTaken)
                        {
                            Settings.CloseStream();

                            _log.Info("Starting BackupService.exe process...");

                            using Process proc = new Process();
                            try
                            {
                                proc.StartInfo.UseShellExecute = false;
                                // BackupService.exe must sit next to the executing assembly; if
                                // the file is missing, Start throws and the error is logged below.
                                proc.StartInfo.FileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "BackupService.exe");
                                proc.StartInfo.CreateNoWindow = true;
                                // The helper receives this process's id as its only argument.
                                proc.StartInfo.Arguments = Process.GetCurrentProcess().Id.ToString();
                                proc.Start();
                            }
                            catch (Exception ex)
                            {
                                _log.Error("failed to run the BackupService process : " + ex.ToString());
                            }

                        }
                    }
                    catch { }
                    Thread.Sleep(60000);
                }
            }, TaskCreationOptions.LongRunning);
        }


        /// <summary>
        /// Runs on a timer thread and reloads BackupStatus each second. The status text is built
        /// only while a backup is running: Progress 40 with Message Uploading gives "Backup in
        /// progress : 40% - Uploading". Otherwise the text is empty.
        /// </summary>
        private void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            BackupStatus status = BackupStatus.Load();
            this.OnlineBackupInProgress = status.InProgress;
            this.OnlineBackupStatus = status.InProgress ? "Backup in progress : " + status.Progress + "% - " + status.Message : string.Empty;
            onlineBackupSettings = OnlineBackupSettings.Instance;

            // Set up a delegate to make it run in main UI thread
            OnPropertyChanged("OnlineBackupLastSuccessful");
            OnPropertyChanged("OnlineBackupLastError");
            // CanExecuteChanged reaches WPF-bound controls, so it is raised on the UI dispatcher.
            // This lets the start and stop buttons follow OnlineBackupInProgress as the polled
            // status changes.
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    // A command the view has not read yet has nobody to tell.
                    performOnlineBackupCommand?.RaiseCanExecuteChanged();
                    stopOnlineBackupCommand?.RaiseCanExecuteChanged();
                }));
        }
        #endregion

        #region Learn More About Online Backup Command

        private DelegateCommand learnAboutOnlineBackupCommand;
        public System.Windows.Input.ICommand LearnAboutOnlineBackupCommand
        {
            get { if (learnAboutOnlineBackupCommand == null) learnAboutOnlineBackupCommand = new DelegateCommand(OnLearnMoreAboutOnlineBackup); return learnAboutOnlineBackupCommand; }
        }

        private void OnLearnMoreAboutOnlineBackup()
        {
            ApplicationHelper.OpenUrl(@"http://www.vendor.example/onlinebackup.aspx");
        }
        #endregion

        #region Update Online Backup Command
        /// <summary>
        /// Every assignment saves the settings immediately, so each value the binding pushes is
        /// written at once.
        /// </summary>
        public string Email
        {
            get { return onlineBackupSettings.Email; }
            set
            {
                onlineBackupSettings.Email = value;
                onlineBackupSettings.Save();
                OnPropertyChanged("Email");
            }
        }

        private string plainPassword;
        /// <summary>
        /// Holds the unencrypted password in memory only; setting it persists nothing until
        /// validation succeeds and SavePassword runs.
        /// </summary>
        public string Password
        {
            get { return plainPassword; }
            set
            {
                plainPassword = value;
                OnPropertyChanged("Password");
            }
        }

        /// <summary>
        /// A blank or whitespace password is stored as an empty string, which the constructor then
        /// treats as no stored password.
        /// </summary>
        private void SavePassword()
        {
            string encryptedPassword = "";
            if (!string.IsNullOrWhiteSpace(plainPassword))
            {
                encryptedPassword = CipherUtility.Encrypt<AesManaged>(plainPassword, "priroRoOrganizer", WindowsService.ApplicationLicense.ComputerIdentificationNumber);
            }

            onlineBackupSettings.Password = encryptedPassword;
            onlineBackupSettings.Save();
        }

        /// <summary>
        /// Saved to the settings on every set, like Email.
        /// </summary>
        public int OnlineBackupInterval
        {
            get { return onlineBackupSettings.BackupFrequency; }
            set
            {
                onlineBackupSettings.BackupFrequency = value;
                onlineBackupSettings.Save();
                OnPropertyChanged("OnlineBackupInterval");
            }
        }

        public string OnlineBackupLastSuccessful
        {
            get
            {
                // DateTime.MinValue marks that no run has succeeded yet, and it is shown as text
                // instead of a date.
                return onlineBackupSettings.LastSuccessfulRun == DateTime.MinValue ? "No successful run" : onlineBackupSettings.LastSuccessfulRun.ToString();
            }
        }

        public string OnlineBackupLastError { get { return onlineBackupSettings.LastError; } }
        #endregion

        #region Perform Backup On Local Machine Command

        private DelegateCommand performLocalBackupCommand;
        public System.Windows.Input.ICommand PerformLocalBackupCommand
        {
            get { if (performLocalBackupCommand == null) performLocalBackupCommand = new DelegateCommand(OnPerformLocalBackup); return performLocalBackupCommand; }
        }

        private void OnPerformLocalBackup()
        {
            // The folder picker opens in the user's documents folder; closing it without OK does
            // nothing.
            FolderBrowserDialog browser = new FolderBrowserDialog();
            browser.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            browser.Description = "Select a folder for backup location...";
            if (browser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var result = ProgressDialog.Execute("Performing database backup...", () =>
                    {
                        BackUp backup = new BackUp(browser.SelectedPath);
                        // Each progress report from the backup is passed to
                        // ReportWithCancellationCheck on the current progress dialog.
                        backup.Start((progress) => ProgressDialog.Current.ReportWithCancellationCheck(progress));
                    }, new ProgressDialogSettings(true, true, true));

                // Cancelled is checked before OperationFailed, so a cancelled run shows the
                // warning even if it is also flagged as failed.
                if (result.Cancelled)
                {
                    System.Windows.Forms.MessageBox.Show("Backup was cancelled!", "priroRo.co", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else if (result.OperationFailed)
                {
                    System.Windows.Forms.MessageBox.Show("Error Occurred during backup : " + result.Error, "priroRo.co", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Backup completed successfully!", "priroRo.co", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }
        #endregion

        #region Validate Password Command

        private DelegateCommand validatePasswordCommand;
        public System.Windows.Input.ICommand ValidatePasswordCommand
        {
            get { if (validatePasswordCommand == null) validatePasswordCommand = new DelegateCommand(OnValidatePassword, CanValidatePassword); return validatePasswordCommand; }
        }

        private void OnValidatePassword()
        {
            // ValidateEmailAndPassword signals a rejected login by throwing, so that case arrives
            // here as a failed result whose error message is shown.
            var result = ProgressDialog.Execute("Validating priroRo credentials...", () => ValidateEmailAndPassword(), new ProgressDialogSettings(false, false, true));
            if (result.OperationFailed)
            {
                System.Windows.Forms.MessageBox.Show("Unable to validate credentials. Please check your email & password! Error : " + result.Error.Message, "priroRo.co", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            else
            {
                // Only a password that has passed validation is encrypted and written to the
                // settings.
                SavePassword();
                System.Windows.Forms.MessageBox.Show("Successfully validated your credentials. Your online backup password is updated!", "priroRo.co", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }
        }

        private bool CanValidatePassword()
        {
            return !string.IsNullOrWhiteSpace(this.Password) && !string.IsNullOrWhiteSpace(this.Email);
        }

        private void ValidateEmailAndPassword()
        {
            OnlineBackup backup = new OnlineBackup(Email, Password);
            if (!backup.Login())
            {
                throw new ArgumentException("Invalid email address or password.");
            }
        }
        #endregion

        #region Perform Online Backup Command

        /// <summary>
        /// Set only from TimerElapsed, using the polled BackupStatus, and read by both online
        /// commands to decide what they allow.
        /// </summary>
        private bool onlineBackupInProgress;
        public bool OnlineBackupInProgress
        {
            get { return this.onlineBackupInProgress; }
            set
            {
                this.onlineBackupInProgress = value;
                OnPropertyChanged("OnlineBackupInProgress");
            }
        }

        private string onlineBackupStatus;
        public string OnlineBackupStatus
        {
            get { return this.onlineBackupStatus; }
            set
            {
                this.onlineBackupStatus = value;
                OnPropertyChanged("OnlineBackupStatus");
            }
        }

        private DelegateCommand performOnlineBackupCommand;
        public System.Windows.Input.ICommand PerformOnlineBackupCommand
        {
            get { if (performOnlineBackupCommand == null) performOnlineBackupCommand = new DelegateCommand(OnPerformOnlineBackup, CanPerformOnlineBackup); return performOnlineBackupCommand; }
        }

        private void OnPerformOnlineBackup()
        {
            // Rechecked here because the status can change between the last CanExecute refresh and
            // the click, and that refresh can be up to a second stale.
            if (!OnlineBackupInProgress)
            {
                // The request is written out by Save rather than carried out here; the running
                // backup's state comes back later through BackupStatus on the timer.
                BackupCommand comm = new BackupCommand { Command = Command.Start };
                comm.Save();
            }
        }

        private bool CanPerformOnlineBackup()
        {
            // Needs both credentials and no backup in progress; the in-progress part changes as
            // the timer refreshes it.
            return !string.IsNullOrWhiteSpace(this.Password) && !string.IsNullOrWhiteSpace(this.Email) && !OnlineBackupInProgress;
        }
        #endregion

        #region Stop Online Backup Command

        private DelegateCommand stopOnlineBackupCommand;
        public System.Windows.Input.ICommand StopOnlineBackupCommand
        {
            get { if (stopOnlineBackupCommand == null) stopOnlineBackupCommand = new DelegateCommand(OnStopOnlineBackup, CanStopOnlineBackup); return stopOnlineBackupCommand; }
        }

        private void OnStopOnlineBackup()
        {
            // Same guard as CanStopOnlineBackup, applied again when the command runs, so a Stop
            // request is saved only while a backup is reported running.
            if (OnlineBackupInProgress)
            {
                BackupCommand comm = new BackupCommand { Command = Command.Stop };
                comm.Save();                
            }
        }
        private bool CanStopOnlineBackup()
        {
            return OnlineBackupInProgress;
        }

        #endregion
    }
}
