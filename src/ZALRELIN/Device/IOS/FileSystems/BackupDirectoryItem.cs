using System.Collections.Generic;

using ZALRELIN.Data.Objects;

namespace ZALRELIN.Device.IOS.FileSystems
{
    /// <summary>
    /// One directory (domain) of a backup session, read from the backup database, with its files.
    /// </summary>
    internal class BackupDirectoryItem : IBackupDirectory, ISyncItem
    {
        private readonly MobileBackupSession session;
        private readonly DirectoryRecord record;
        private readonly BackupFileCollection files;
        private ChangeState state;

        public BackupDirectoryItem(MobileBackupSession session, DirectoryRecord record)
        {
            this.session = session;
            this.record = record;
            files = new BackupFileCollection(this);
            state = (ChangeState)record.State;
        }

        public MobileBackupSession Session
        {
            get { return session; }
        }

        public DirectoryRecord Record
        {
            get { return record; }
        }

        public BackupFileCollection Files
        {
            get { return files; }
        }

        IList<IBackupFile> IBackupDirectory.Files
        {
            get { return files; }
        }

        public ChangeState State
        {
            get { return state; }
            set { state = value; }
        }

        /// <summary>
        /// Takes the state all files share (e.g. every file excluded makes the directory
        /// excluded); with no files or mixed states the directory keeps its own.
        /// </summary>
        public void UpdateState()
        {
            List<ChangeState> states = new List<ChangeState>();
            lock (files.SyncRoot)
            {
                foreach (IBackupFile file in files)
                {
                    states.Add(file.State);
                }
            }
            state = BackupStates.Aggregate((ChangeState)record.State, states);
        }
    }
}
