namespace PriroRo.Organizer.Server.BackupService
{
    /// <summary>
    /// What the admin program asks of the backup service through backupCommand.xml; None, the
    /// default of a fresh BackupCommand, asks nothing.
    /// </summary>
    public enum Command
    {
        None,
        Start,
        Stop,
        RestoreStart
    }
}
