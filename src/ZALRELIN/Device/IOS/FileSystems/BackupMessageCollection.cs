namespace ZALRELIN.Device.IOS.FileSystems
{
    /// <summary>
    /// The change messages of one backup file, with the state of their loading.
    /// </summary>
    internal class BackupMessageCollection : DataItemList<BackupMessageInfo, BackupMessageInfo>
    {
        private readonly BackupFileItem file;

        public BackupMessageCollection(BackupFileItem file)
        {
            this.file = file;
        }

        public BackupFileItem File
        {
            get { return file; }
        }

        public SyncState SyncState { get; set; }
    }
}
