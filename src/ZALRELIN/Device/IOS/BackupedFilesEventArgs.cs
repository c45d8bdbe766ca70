using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The files a backup handler has received so far, by file id.
    /// </summary>
    internal class BackupedFilesEventArgs : EventArgs
    {
        private readonly Dictionary<string, BackupedFileInfo> backupedFiles;

        public BackupedFilesEventArgs(Dictionary<string, BackupedFileInfo> backupedFiles)
        {
            this.backupedFiles = backupedFiles;
        }

        public Dictionary<string, BackupedFileInfo> BackupedFiles
        {
            get { return backupedFiles; }
        }
    }
}
