/*
 * Backup choices; the zero value, the enum's default, means unconfigured.
 */
namespace priroRo.Organizer.OP.Common
{
    public enum BackupMode
    {
        NotConfigured = 0,
        AutomaticOffSite = 1,
        Manual = 2
    }
} 
