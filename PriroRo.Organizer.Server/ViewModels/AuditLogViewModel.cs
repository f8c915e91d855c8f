/*
 * Shows the newest audit log entries and lets the user delete all of them. The constructor loads
 * up to 500 entries, latest Time first, into a local collection. The clear command runs the
 * database deletion under a progress dialog and reports the outcome in a message box. Only when
 * the deletion succeeds does it also empty the local collection.
 */
using System.Collections.ObjectModel;
using PriroRo.Organizer.Server.Commands;
using PriroRo.Organizer.ServiceLibrary;
using PriroRo.Organizer.UserControls;
using System;
using System.Linq;
using System.Windows;

namespace PriroRo.Organizer.Server.ViewModels
{
    public class AuditLogViewModel : ViewModelBase
    {
        private ObservableCollection<Log> logEntries;
        private DelegateCommand clearLogCommand;

        public AuditLogViewModel()
        {
            logEntries = new ObservableCollection<Log>();
            using (var context = new ServerDBContainer(ServiceSettings.EntityConnectionStringEx))
            {
                // Ordering before Take keeps the 500 most recent entries rather than an arbitrary
                // 500.
                foreach (var logEntry in context.Logs.OrderByDescending(log => log.Time).Take(500))
                {
                    logEntries.Add(logEntry);
                }
            }
        }

        public ReadOnlyObservableCollection<Log> LogEntries { get { return new ReadOnlyObservableCollection<Log>(logEntries); } }
        public System.Windows.Input.ICommand ClearLogCommand { get { if (clearLogCommand == null) clearLogCommand = new DelegateCommand(OnClearLog); return clearLogCommand; } }

        private void OnClearLog()
        {
            string operation = "Deleting all entries in log file...";
            var result = ProgressDialog.Execute(operation, () => DoClearLog(), new ProgressDialogSettings(false, false, true));
            if (result.OperationFailed)
            {
                System.Windows.Forms.MessageBox.Show("Unable to clear the log file. Exception details : " + result.Error, "priroRo.co", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            else
            {
                // The database rows are already deleted at this point, so the displayed list is
                // emptied directly instead of being reloaded.
                logEntries.Clear();
                System.Windows.Forms.MessageBox.Show("Successfully cleared log.", "priroRo.co", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Opens its own context, separate from the one used for loading, and marks every log row
        /// for deletion before one SaveChanges call writes them all.
        /// </summary>
        private static void DoClearLog()
        {
            using (var context = new ServerDBContainer(ServiceSettings.EntityConnectionStringEx))
            {
                foreach (var log in context.Logs)
                    context.Logs.DeleteObject(log);

                context.SaveChanges();
            }
        }
    }
}
