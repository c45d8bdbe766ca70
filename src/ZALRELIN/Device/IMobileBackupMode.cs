namespace ZALRELIN.Device
{
    /// <summary>
    /// A device that can be backed up.
    /// </summary>
    public interface IMobileBackupMode
    {
        IMobileBackupManager BackupManager { get; }
    }
}
