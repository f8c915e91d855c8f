/*
 * View model behind the restore screen, offering a local-file restore and an online restore. The
 * local path lets the user pick a file, reads it to show the backup's date and time for
 * confirmation, then runs the restore inside a progress dialog. The online path uses Email, kept
 * in the shared online backup settings, and Password, kept only in memory, to fetch the list of
 * available backups. The user picks one in a dialog, and the restore runs after a restore-start
 * command is saved and a settings lock is taken. Each command is created on first access and
 * cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using priroRo.Organizer.Backup;
using System.Windows.Input;
using PriroRo.Organizer.Server.Commands;
using PriroRo.Organizer.Server.Code;
using System.Windows.Forms;
using System.Windows;
using MessageBox = System.Windows.Forms.MessageBox;
using PriroRo.Organizer.Server.BackupService;
using priroRo.Organizer.Restore;
using PriroRo.Organizer.UserControls;

namespace PriroRo.Organizer.Server.ViewModels
{
    public class RestoreViewModel : ViewModelBase
    {
        #region [ Fields ]

        /// <summary>
        /// Shared settings instance; Email reads straight from it and every Email assignment writes
        /// to it and saves.
        /// </summary>
        private OnlineBackupSettings onlineBackupSettings;


        private DelegateCommand learnAboutOnlineBackupCommand;
        private DelegateCommand restoreLocalBackupCommand;
        /// <summary>
        /// Held only in this field and never saved to the settings, unlike Email.
        /// </summary>
        private string plainPassword;
        private DelegateCommand restoreOnlineBackupCommand;

        #endregion

        #region [ Commands ]

        public ICommand LearnAboutOnlineBackupCommand
        {
            get
            {
                // Created lazily once, so bindings always get the same command instance.
                if (learnAboutOnlineBackupCommand == null)
                {
                    learnAboutOnlineBackupCommand = new DelegateCommand(OnLearnMoreAboutOnlineBackup);                    
                }

                return learnAboutOnlineBackupCommand;
            }
        }

        private void OnLearnMoreAboutOnlineBackup()
        {
            ApplicationHelper.OpenUrl(Messages.GetMessage(5486));
        }


        public ICommand RestoreLocalBackupCommand
        {
            get
            {
                if (restoreLocalBackupCommand == null)
                {
                    restoreLocalBackupCommand = new DelegateCommand(OnRestoreLocalBackup);
                }

                return restoreLocalBackupCommand;
            }
        }

        private void OnRestoreLocalBackup()
        {
            var ofd = new OpenFileDialog();
            ofd.Filter = Messages.GetMessage(7160);
            ofd.Title = Messages.GetMessage(7252);
            ofd.CheckFileExists = true;

            // Nothing happens if the dialog is cancelled.
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                var ds = new BackupDataSet();
                // The file must hold at least one backup information row, because the first row
                // supplies the date and time shown in the confirmation.
                ds.ReadXml(ofd.FileName);
                if (MessageBox.Show(String.Format(Messages.GetMessage(7346), ds.BackupInformation.First().DateAndTime.ToLongDateString(), ds.BackupInformation.First().DateAndTime.ToLongTimeString()),
                    Messages.GetMessage(7504),
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question) == DialogResult.Yes)
                {

                    // The restore runs inside the progress dialog, and each progress value is
                    // forwarded to the current dialog.
                    ProgressDialogResult result = ProgressDialog.Execute(Messages.GetMessage(7548), () =>
                    {
                        Restore restore = new Restore(ofd.FileName);

                        restore.Start((progress) => ProgressDialog.Current.ReportWithCancellationCheck(progress));                        
                    }, new ProgressDialogSettings(true, false, true));

                    // A failure shows the error text appended to a looked-up message, and
                    // otherwise a success message is shown.
                    if (result.OperationFailed)
                    {
                        MessageBox.Show(Messages.GetMessage(7616) + result.Error, Messages.GetMessage(7652), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        MessageBox.Show(Messages.GetMessage(7682), Messages.GetMessage(7746), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
        }

        public string Email
        {
            get { return onlineBackupSettings.Email; }
            // Every assignment saves the settings immediately and then raises change notification.
            set
            {
                onlineBackupSettings.Email = value;
                onlineBackupSettings.Save();
                OnPropertyChanged(Messages.GetMessage(5552));
            }
        }

        public string Password
        {
            get { return plainPassword; }
            set 
            {
                plainPassword = value;
                OnPropertyChanged(Messages.GetMessage(5566));
            }
        }

        public ICommand RestoreOnlineBackupCommand
        {
            get
            {
                if (restoreOnlineBackupCommand == null)
                {
                    // CanRestoreOnlineBackup gates execution, so the command stays disabled until
                    // both credentials are non-blank.
                    restoreOnlineBackupCommand = new DelegateCommand(OnRestoreOnlineBackup, CanRestoreOnlineBackup);
                }

                return restoreOnlineBackupCommand;
            }
        }

        private void OnRestoreOnlineBackup()
        {
            var onlineRestore = new OnlineRestore(Email, Password);
            
            // Initialized because an assignment inside the lambda doesn't count as definite
            // assignment for the read further down.
            List<AvailableBackup> availableBackups = new List<AvailableBackup>();

            ProgressDialogResult result = ProgressDialog.Execute(Messages.GetMessage(7780), () =>
            {
                availableBackups = onlineRestore.GetAvailableBackups();

            }, new ProgressDialogSettings(false, false, true));

            // On a failed fetch the method stops before the selection dialog is shown.
            if (result.OperationFailed)
            {
                MessageBox.Show(Messages.GetMessage(7616) + result.Error, Messages.GetMessage(7652), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }      

            AvailableBackupsDialog dlg = new AvailableBackupsDialog();
            var viewModel = new AvailableBackupsViewModel(availableBackups);
            dlg.DataContext = viewModel;
            dlg.Owner = ApplicationHelper.GetActiveWindow();

            // ShowDialog returns a nullable bool, so only an explicit true goes on to the restore,
            // and false or null do nothing.
            var res = dlg.ShowDialog();

            if (res == true)
            {
                ProgressDialogResult dialogResult = ProgressDialog.Execute(Messages.GetMessage(7872), () =>
                {
                    // The restore-start command is saved first, and then the settings lock is
                    // polled every 100 ms with no timeout until it is obtained. Only after that
                    // does the restore of the selected backup begin.
                    BackupCommand command = new BackupCommand() { Command = Command.RestoreStart };
                    command.Save();

                    while(!Settings.GetLock())
                    {
                        System.Threading.Thread.Sleep(100);
                    }

                    onlineRestore.Start(viewModel.SelectedBackup, (percent, progress) =>
                        ProgressDialog.Current.ReportWithCancellationCheck(percent, progress));
                }, new ProgressDialogSettings(true, false, false));

                if (dialogResult.OperationFailed)
                {
                    MessageBox.Show(Messages.GetMessage(7616) + dialogResult.Error, Messages.GetMessage(7652), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    MessageBox.Show(Messages.GetMessage(7682), Messages.GetMessage(7746), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

                // Runs after both a failed and a successful restore, but only on the path where
                // the user confirmed a backup.
                Settings.CloseStream();
            }
        }

        private bool CanRestoreOnlineBackup()
        {
            // Both values must contain a non-whitespace character; for example, Email "a@b" with
            // Password "  " gives false.
            return !(String.IsNullOrWhiteSpace(Password) || String.IsNullOrWhiteSpace(Email));
        }

        #endregion


        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public RestoreViewModel()
        {
            // Password starts empty, so the online restore command is disabled until one is
            // entered.
            onlineBackupSettings = OnlineBackupSettings.Instance;
            plainPassword = "";
        }
    }
}
