/*
 * Holds setup choices: computer count, data storage location and administrator credentials. The
 * constructor calls Reset, so both choices start as NotSet and both credentials as empty strings
 * rather than null.
 */
namespace priroRo.Organizer.OP.Manager.Models
{
    public class ConfigurationModel
    {
        public ConfigurationModel()
        {
            Reset();
        }

        public NumberOfComputers Computers { get; set; }

        public DataStorageLocation StorageLocation { get; set; }

        public string AdminUsername { get; set; }

        public string AdminPassword { get; set; }

        /// <summary>
        /// Internal, so only this assembly can restore these defaults on an existing instance.
        /// </summary>
        internal void Reset()
        {
            Computers = NumberOfComputers.NotSet;
            StorageLocation = DataStorageLocation.NotSet;
            AdminUsername = string.Empty;
            AdminPassword = string.Empty;
        }
    }
}
