namespace ZALRELIN.Device.IOS.FileSystems
{
    /// <summary>
    /// The files of one backup directory, with the state of their loading.
    /// </summary>
    internal class BackupFileCollection : DataItemList<BackupFileItem, IBackupFile>
    {
        private readonly BackupDirectoryItem directory;

        public BackupFileCollection(BackupDirectoryItem directory)
        {
            this.directory = directory;
        }

        public BackupDirectoryItem Directory
        {
            get { return directory; }
        }

        /// <summary>
        /// True: a load reads every file of the backup into this directory, not only its own.
        /// </summary>
        public bool LoadAllFiles { get; set; }

        public SyncState SyncState { get; set; }
    }
}
