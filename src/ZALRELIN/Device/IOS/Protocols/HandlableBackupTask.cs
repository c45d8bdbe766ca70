using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// A backup whose received files are offered to backup handlers: each handler decides for
    /// itself whether it uses a file and where its copy goes, is told once the file is stored, and
    /// is finished when the backup ends. The backup is not stopped when a handler reports early
    /// that it has its files: some report after every file (the app handlers) although their
    /// readers need more of them, and a backup stopped midway leaves the manifest without the
    /// records dropped for sending again.
    /// </summary>
    internal class HandlableBackupTask : BackupTask
    {
        private readonly List<BackupHandler> handlers;
        private readonly Dictionary<BackupHandler, BackupFileEventArgs> current = new Dictionary<BackupHandler, BackupFileEventArgs>();

        public HandlableBackupTask(AMDevice device, IDirectoryInfoSource source, IDirectoryStorage storage,
            IEnumerable<BackupHandler> handlers, SyncCompletedHandler completed, object userState)
            : base(device, source, storage, AppleBackupOptions.None, completed, userState)
        {
            this.handlers = new List<BackupHandler>(handlers);
        }

        public IList<BackupHandler> Handlers
        {
            get { return handlers; }
        }

        protected override void OnPreExecute()
        {
            base.OnPreExecute();
            foreach (BackupHandler handler in handlers)
            {
                handler.SetBackupTask(this);
            }
        }

        protected override bool OnCheckBackupFile(string fileName, string hashFileName, ref string outFileName)
        {
            current.Clear();
            bool used = false;
            foreach (BackupHandler handler in handlers)
            {
                BackupFileEventArgs e = new BackupFileEventArgs(hashFileName, fileName, BackupFileType.File);
                handler.LastUseFileID = hashFileName;
                handler.OnCheckBackupFile(e);
                current[handler] = e;
                used |= e.UseFile;
            }
            return used;
        }

        protected override bool OnCheckIncBackupFile(string domain, string fileName, string hashFileName)
        {
            ZALRELIN.Device.IOS.MBFileRecord record = new ZALRELIN.Device.IOS.MBFileRecord();
            record.key = hashFileName;
            record.Domain = domain;
            record.Path = fileName;
            record.Fileytype = MbdbFileType.File;
            foreach (BackupHandler handler in handlers)
            {
                if (handler.OnCheckIncBackupFile(record))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Each handler that uses the file gets its own copy in the storage folder under its
        /// OutFileName (the backup file itself when it gave none), then OnAfterBackupFile.
        /// </summary>
        protected override void OnAfterBackupFile(string fileName, string hashFileName, string outFileName, IMutableFileInfo backupFile)
        {
            foreach (KeyValuePair<BackupHandler, BackupFileEventArgs> pair in current)
            {
                BackupFileEventArgs e = pair.Value;
                if (!e.UseFile)
                {
                    continue;
                }
                IFileInfo fileInfo = backupFile;
                if (!string.IsNullOrEmpty(e.OutFileName))
                {
                    IMutableFileInfo outFile = Storage.GetFile(e.OutFileName);
                    if (!string.Equals(outFile.FullName, backupFile.FullName))
                    {
                        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(outFile.FullName));
                        System.IO.File.Copy(backupFile.FullName, outFile.FullName, true);
                    }
                    fileInfo = outFile;
                }
                e.FileInfo = fileInfo;
                e.BackupFileInfo = new BackupedFileInfo(hashFileName, fileName, e.OutFileName, fileInfo);
                pair.Key.OnAfterBackupFile(e);
            }
            current.Clear();
        }

        protected override void OnCompleted(SyncCompletedEventArgs e)
        {
            // The handlers end with the backup, with its result.
            foreach (BackupHandler handler in handlers)
            {
                handler.SetHandled(IsSuccess);
            }
            base.OnCompleted(e);
        }
    }
}
