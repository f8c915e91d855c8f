/*
 * Backs a dialog that lets the user pick one backup from a list handed in by the caller. The
 * restore command is enabled only while a backup is selected. Executing it passes true to
 * DialogResultCommand.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using PriroRo.Organizer.Server.Commands;
using priroRo.Organizer.Restore;

namespace PriroRo.Organizer.Server.ViewModels
{
    class AvailableBackupsViewModel : ViewModelBase, PriroRo.Organizer.Server.Code.IDialogWindow
    {
        private readonly List<AvailableBackup> availableBackups;
        private AvailableBackup selectedBackup;

        public AvailableBackupsViewModel(List<AvailableBackup> availableBackups)
        {
            this.availableBackups = availableBackups;
        }

        /// <summary>
        /// Each get copies the list into a new collection, so items added to one copy are not seen
        /// by the view model or by other copies.
        /// </summary>
        public ObservableCollection<AvailableBackup> AvailableBackups { get { return new ObservableCollection<AvailableBackup>(availableBackups); } }
        public AvailableBackup SelectedBackup
        {
            get { return selectedBackup; }
            set
            {
                selectedBackup = value;
                // Setting null stores the value but raises no change notification.
                if (value != null)
                    OnPropertyChanged("SelectedBackup");
            }
        }

        #region Restore Command

        private DelegateCommand restoreCommand;
        public System.Windows.Input.ICommand RestoreCommand
        {
            get { if (restoreCommand == null) restoreCommand = new DelegateCommand(OnRestore, CanRestore); return restoreCommand; }
        }

        private void OnRestore()
        {
            DialogResultCommand.Execute(true);
        }

        /// <summary>
        /// Set by the dialog: closes it with the given result.
        /// </summary>
        public System.Windows.Input.ICommand DialogResultCommand { get; set; }

        private bool CanRestore()
        {
            return SelectedBackup != null;
        }

        #endregion
    }
}
