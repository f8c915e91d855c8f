/*
 * Declares two three-value enums, each with NotSet first, so NotSet is each enum's zero default.
 */
using Westwind.Utilities.Configuration;

namespace priroRo.Organizer.OP.Manager.Models
{
    public enum DataStorageLocation
    {
        NotSet,
        Local,
        Remote
    }

    public enum NumberOfComputers
    {
        NotSet,
        Single,
        Multiple
    }
}
