/*
 * Holds backup settings: mode and credentials. The constructor calls Reset, so a new instance
 * starts as NotConfigured with empty, non-null credential strings.
 */
using priroRo.Organizer.OP.Common;

namespace priroRo.Organizer.OP.Manager.Models
{
    public class BackupConfigurationModel
    {
        public BackupConfigurationModel()
        {
            Reset();
        }

        public BackupMode BackupMode { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        // -- Internal Functions -- //

        internal void Reset()
        {
            // Reset also lets code in this assembly return an existing instance to this
            // unconfigured state.
            BackupMode = BackupMode.NotConfigured;
            Username = string.Empty;
            Password = string.Empty;
        }
    }
}
