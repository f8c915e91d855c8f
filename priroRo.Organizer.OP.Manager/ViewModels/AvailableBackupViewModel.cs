/*
 * Exposes an AvailableBackup's name and creation time for data binding; each read-only getter
 * forwards to the wrapped backup and is marked with PostSharp's Log attribute.
 */
namespace priroRo.Organizer.OP.Manager.ViewModels
{
    using Caliburn.Micro;
    using System;

    using priroRo.Organizer.OP.Backup;
    using priroRo.Organizer.OP.Common;
    using PostSharp.Patterns.Diagnostics;

    public class AvailableBackupViewModel : PropertyChangedBase
    {
        private AvailableBackup _backup;

        public AvailableBackupViewModel(AvailableBackup backup)
        {
            // No null check is made here, so a null backup surfaces only when a getter is first
            // read.
            _backup = backup;
        }

        
        public String Name
        {
            [Log]
            get
            {
                return _backup.Name;
            }
        }

        public DateTime CreatedOn
        {
            [Log]
            get
            {
                return _backup.CreatedOn;
            }
        }
    }
}
