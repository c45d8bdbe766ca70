using System.Collections.Generic;

using ZALRELIN.Data.Objects;

namespace ZALRELIN.Device.IOS.FileSystems
{
    /// <summary>
    /// One file of a backup directory, read from the backup database, with its change messages.
    /// </summary>
    internal class BackupFileItem : IBackupFile, ISyncItem
    {
        private readonly BackupDirectoryItem directory;
        private readonly BackupFileRecord record;
        private readonly BackupMessageCollection messages;
        private ChangeState state;

        public BackupFileItem(BackupDirectoryItem directory, BackupFileRecord record)
        {
            this.directory = directory;
            this.record = record;
            messages = new BackupMessageCollection(this);
            state = (ChangeState)record.State;
        }

        public BackupDirectoryItem Directory
        {
            get { return directory; }
        }

        public BackupFileRecord Record
        {
            get { return record; }
        }

        public BackupMessageCollection Messages
        {
            get { return messages; }
        }

        /// <summary>The category of the application the file belongs to (0 for none).</summary>
        public int Category { get; set; }

        public ChangeState State
        {
            get { return state; }
            set { state = value; }
        }

        /// <summary>
        /// Takes the state all messages share; with none or mixed states the file keeps its own.
        /// </summary>
        public void UpdateState()
        {
            List<ChangeState> states = new List<ChangeState>();
            lock (messages.SyncRoot)
            {
                foreach (BackupMessageInfo message in messages)
                {
                    states.Add(message.State);
                }
            }
            state = BackupStates.Aggregate((ChangeState)record.State, states);
        }
    }
}
