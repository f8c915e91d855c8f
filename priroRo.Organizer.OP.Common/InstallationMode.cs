/*
 * Installation layouts; the zero value, the enum's default, means unconfigured.
 */
namespace priroRo.Organizer.OP.Common
{
    public enum InstallationMode
    {
        NotConfigured = 0,
        SingleComputer = 1,
        MultiComputerClient = 2,
        MultiComputerClientServer = 3,
    }
} 
