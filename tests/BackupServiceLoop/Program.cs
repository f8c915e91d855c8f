using System.Reflection;
using PriroRo.Organizer.Server.BackupService;

namespace BackupServiceLoop
{
    /// <summary>
    /// What the backup service's Main does once its licence check has passed (the check refuses
    /// here): take the lock, then run the command loop until a restore command ends the process.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            if (!Settings.GetLock())
                return 1;
            typeof(Settings).Assembly.GetType("PriroRo.Organizer.Server.BackupService.Program")
                .GetMethod("StartProcessLoop", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            return 0;
        }
    }
}
