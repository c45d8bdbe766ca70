namespace ZALRELIN.Device.IOS.FileSystems
{
    /// <summary>
    /// What a read of the backup database found: how many files, how large, and whether the
    /// backup has finished.
    /// </summary>
    internal class BackupProgressInfo
    {
        public int FileCount { get; set; }

        public long TotalSize { get; set; }

        public bool IsCompleted { get; set; }
    }
}
