namespace ZALRELIN.Device.IOS.FileSystems
{
    /// <summary>
    /// A file of a device backup with its change messages.
    /// </summary>
    internal interface IBackupFile
    {
        ChangeState State { get; }

        BackupMessageCollection Messages { get; }
    }
}
