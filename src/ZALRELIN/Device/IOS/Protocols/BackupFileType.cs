namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// Kind of an entry received during a backup.
    /// </summary>
    public enum BackupFileType
    {
        File = 0,
        Directory = 1
    }
}
