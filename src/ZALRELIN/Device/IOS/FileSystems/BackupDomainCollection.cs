namespace ZALRELIN.Device.IOS.FileSystems
{
    /// <summary>
    /// The directories (domains) of a backup session, with the state of their loading and the
    /// size found.
    /// </summary>
    internal class BackupDomainCollection : DataItemList<BackupDirectoryItem, IBackupDirectory>
    {
        private readonly MobileBackupSession session;
        private readonly BackupProgressInfo progress = new BackupProgressInfo();

        public BackupDomainCollection(MobileBackupSession session)
        {
            this.session = session;
        }

        public MobileBackupSession Session
        {
            get { return session; }
        }

        public BackupProgressInfo Progress
        {
            get { return progress; }
        }

        public SyncState SyncState { get; set; }
    }
}
