/*
 * Shows a dialog listing off-site backups and reports whether the user picked one to restore. The
 * caller passes in the backup list. The view binds to AvailableBackups and
 * SelectedAvailableBackup. Restore is enabled only while an item is selected, and the dialog
 * closes with true for Restore or false for Cancel.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using priroRo.Organizer.OP.Backup;
using Caliburn.Micro;
using Microsoft.WindowsAPICodePack.Dialogs;
using NLog;
using PostSharp.Patterns.Diagnostics;

namespace priroRo.Organizer.OP.Manager.ViewModels
{
    public class SelectOffSiteBackupViewModel : Screen
    {
	    #region Fields

	    private List<AvailableBackup> _availableOffSiteBackups;

	    private AvailableBackupViewModel _selectedAvailableBackup;

        #endregion

		#region Constructors and Destructors

	    public SelectOffSiteBackupViewModel(List<AvailableBackup> availableOffSiteBackups)
        {
            _availableOffSiteBackups = availableOffSiteBackups;
            DisplayName = "priroRo Organizer Available Off-Site Backups to Restore";
        }

		#endregion

		#region Public Properties

	    public ObservableCollection<AvailableBackupViewModel> AvailableBackups
	    {
		    get
		    {
				// Each read wraps every backup in a new view model, so two reads return different
				// instances.
				return new ObservableCollection<AvailableBackupViewModel>(from b in _availableOffSiteBackups select new AvailableBackupViewModel(b));
		    }
	    }

	    public AvailableBackupViewModel SelectedAvailableBackup
	    {
		    get
		    {
			    return _selectedAvailableBackup;
		    }
		    set
		    {
			    _selectedAvailableBackup = value;
				// Tells Caliburn to re-read the CanRestore guard, which toggles the Restore action
				// as the selection changes.
				NotifyOfPropertyChange(() => CanRestore);
		    }
	    }
		#endregion

		#region Public Methods and Operators

	    [Log]
	    public void Cancel()
		{
			TryCloseAsync(false);
		}

	    [Log]
	    public void Restore()
		{
			TryCloseAsync(true);
		}

		#endregion

		public bool CanRestore
	    {
		    get { return SelectedAvailableBackup != null; }
	    }
    }
}
