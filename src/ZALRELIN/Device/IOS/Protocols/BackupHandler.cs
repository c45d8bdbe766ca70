/*
 * Decides which files of a running device backup are wanted and where they go, then waits until
 * that backup reports it is done. A backup task is attached with SetBackupTask, each file is
 * offered to OnCheckBackupFile (or OnCheckIncBackupFile for incremental runs), and
 * OnAfterBackupFile is called once it is written. Files match either by exact file ID against
 * needfiles or by path prefix against includeDirs, and results accumulate in backupedfiles keyed
 * by file ID. OnWork only blocks until SetHandled or cancellation, so the task's outcome is
 * whatever the backup side passes to SetHandled.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS.Protocols
{
    internal class BackupHandler : AsyncTask
    {
        /// <summary>
        /// 表示完成的条件
        /// </summary>
        public enum CompleteWhith
        {
            /// <summary>
            /// 所有文件
            /// </summary>
            All = 0,
            /// <summary>
            /// 需要与备份文件
            /// </summary>
            NeedFiles = 1,
            /// <summary>
            /// 自定义
            /// </summary>
            Custom = 2
        }
        /// <summary>
        /// 配对文件的备份情况(FileID,BackupedFileInfo)
        /// </summary>
        protected Dictionary<string, BackupedFileInfo> backupedfiles = new Dictionary<string, BackupedFileInfo>();
        /// <summary>
        /// 配对文件(OriginalFileID,localVirtualPath+localFileName)
        /// </summary>
        protected IDictionary<string, string> needfiles;
        /// <summary>
        /// 需包含的目录
        /// </summary>
        protected IDictionary<string, string> includeDirs;
        /// <summary>
        /// 已备份配对文件数量
        /// </summary>
        protected int backupeddbFilesCount;
        /// <summary>
        /// Only NeedFiles is acted on in this class, where OnAfterBackupFile raises
        /// NeedFilesFinished; with All or Custom nothing here raises that event.
        /// </summary>
        private CompleteWhith completeWith;

        //备份时用到的
        protected HandlableBackupTask backupTask;
        protected IMutableDirectoryInfo source;
        /// <summary>
        /// Cached from the attached task by SetBackupTask; its PathUtils builds output names for
        /// directory matches, so it must be set before OnCheckBackupFile falls through to
        /// includeDirs.
        /// </summary>
        protected IMutableDirectoryInfo storage;

        /// <summary>
        /// 表示需要的文件备份完成后发生
        /// </summary>
        public BackupedFilesEventHandler NeedFilesFinished;

        public BackupHandler(CompleteWhith completeWith)
        {
            this.AutoStart = false;
            this.needfiles = new Dictionary<string, string>();
            this.includeDirs = new Dictionary<string, string>();
            this.completeWith = completeWith;
        }
        /// <summary>
        /// 创建备份处理实例
        /// </summary>
        /// <param name="needfiles">指定一个配对文件(OriginalFileID,localVirtualPath+localFileName)列表以供匹配</param>
        /// <param name="includeDirs">需包含的目录</param>
        /// <param name="completeWith">异步操作完成的条件</param>
        public BackupHandler(IDictionary<string, string> needfiles, IDictionary<string, string> includeDirs, CompleteWhith completeWith)
        {
            this.AutoStart = false;
            // Null maps become empty dictionaries, so lookups never meet null through this
            // constructor; an empty needfiles simply matches no file by ID.
            this.needfiles = needfiles ?? new Dictionary<string, string>();
            this.includeDirs = includeDirs ?? new Dictionary<string, string>();
            this.completeWith = completeWith;
        }

        internal void SetBackupTask(HandlableBackupTask backupTask)
        {
            // Must run before any file callback, because GetBackupFilePath, Source and the
            // includeDirs branch of OnCheckBackupFile all dereference the task or its storage;
            // OnPreExecute is triggered here, at attach time.
            this.backupTask = backupTask;
            this.source = backupTask.Source;
            this.storage = backupTask.Storage;
            this.OnPreExecute();
        }

        internal string LastUseFileID
        {
            get { return lastUseFileID; }
            set
            {
                if (value != lastUseFileID)
                {
                    lastUseFileID = value;
                }
            }
        }

        public string GetBackupFilePath(string hashFileName)
        {
            return backupTask.GetBackupFilePath(hashFileName);
        }

        #region AsyncTask  成员

        protected override void OnPreExecute()
        {
            base.OnPreExecute();
        }

        /// <summary>
        /// Manual-reset, so once SetHandled signals it, it stays set: IsHandled keeps returning
        /// true and OnWork returns on its next wait.
        /// </summary>
        private readonly System.Threading.ManualResetEvent handledEvent = new System.Threading.ManualResetEvent(false);
        private bool handledResult;

        /// <summary>
        /// Called by the backup task once this handler has the files it needs, or when the backup
        /// ends; the handler's work then completes with that result.
        /// </summary>
        internal void SetHandled(bool success)
        {
            // The result is stored before the event is set, so a waiter released by Set reads the
            // final value.
            handledResult = success;
            handledEvent.Set();
        }

        internal bool IsHandled
        {
            get { return handledEvent.WaitOne(0); }
        }

        /// <summary>
        /// The handler runs as long as the backup feeding it: it completes when SetHandled is
        /// called, or as cancelled.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            // Waits in 200 ms slices so cancellation is noticed within about 200 ms even if
            // SetHandled never comes; a cancelled run returns false whatever result was stored.
            while (!handledEvent.WaitOne(200))
            {
                if (IsCancelled)
                {
                    return false;
                }
            }
            return handledResult;
        }

        internal void OnBackupStepChanged(IAsyncTaskStepEventArgs e)
        {
            // Re-raises the backup's step events as this task's own, so listeners on the handler
            // see the backup's progress.
            base.OnStepChanged(e);
        }

        private string lastUseFileID;

        public virtual void OnCheckBackupFile(BackupFileEventArgs e)
        {
            // Exact match by file ID comes first; MatchType is set to MatchFile whenever needfiles
            // exists, even when the lookup misses, and is overwritten below if a directory
            // matches.
            if (needfiles != null)
            {
                string outFileName;
                e.UseFile = this.needfiles.TryGetValue(e.FileID, out outFileName );

                e.MatchType = BackupFileMatchType.MatchFile;
                if (!string.IsNullOrEmpty(outFileName))
                {
                    e.OutFileName = outFileName;
                }
            }
            if (!e.UseFile)
            {
                // storage is dereferenced before includeDirs is checked, so this line needs
                // SetBackupTask to have run even when no directories are configured.
                var d = storage.PathUtils;
                if (this.includeDirs != null)
                {
                    // The first key in enumeration order that prefixes FileName wins, and the
                    // output is the mapped folder joined with the rest of the name, invalid
                    // characters turned into '_'. Example: key "Library/SMS/", value "sms",
                    // FileName "Library/SMS/a.jpg" leaves remainder "a.jpg", joined with "sms".
                    foreach (var item in this.includeDirs)
                    {
                        if (e.FileName.StartsWith(item.Key))
                        {
                            // An empty mapped folder still selects the file but leaves OutFileName
                            // as it was.
                            if (!string.IsNullOrEmpty(item.Value))
                            {
                                e.OutFileName = d.Combine(item.Value, d.ReplacePathInvalidChars(e.FileName.Substring(item.Key.Length), '_'));
                            }
                            e.UseFile = true;
                            e.MatchType =  BackupFileMatchType.MatchDirs;
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 增量数据备份时的文件过滤
        /// </summary>
        /// <param name="fileRecord">记录</param>
        /// <returns>是否包括(True包括，False不包括)</returns>
        public virtual bool OnCheckIncBackupFile(ZALRELIN.Device.IOS.MBFileRecord fileRecord)
        {
            return OnCheckIncBackupFile(fileRecord.Domain, fileRecord.Path, fileRecord.FileId, fileRecord.Type);
        }
        public virtual bool OnCheckIncBackupFile(string domain, string deviceFilePath,string fileId, FileSystemType fileType)
        {
            bool result = false;
            // Incremental filtering consults needfiles only: plain files whose ID is a key are
            // included, while directories, other types, empty IDs and includeDirs prefixes are all
            // excluded.
            if (needfiles != null && !string.IsNullOrEmpty(fileId))
            {
                if (fileType == FileSystemType.File)
                    result = needfiles.ContainsKey(fileId);
            }
            return result;
        }

        public virtual void OnAfterBackupFile(BackupFileEventArgs e)
        {
            // Directories and unused files are neither counted nor recorded; a repeated FileID
            // overwrites its map entry but increments the counter again.
            if ((e.FileType != BackupFileType.Directory) && e.UseFile)
            {
                if (e.MatchType == BackupFileMatchType.MatchFile)
                {
                    this.backupeddbFilesCount++;
                }
                this.backupedfiles[e.FileID] = e.BackupFileInfo;
            }

            // Checked after every file, so once the count reaches needfiles.Count each later call
            // raises NeedFilesFinished again, and with an empty needfiles the first call already
            // fires. Example: with 3 needed IDs it first fires after the third MatchFile backup.
            if (this.completeWith == CompleteWhith.NeedFiles
                && this.backupeddbFilesCount >= this.needfiles.Count)
            {
                this.OnNeedFilesFinished(new BackupedFilesEventArgs(this.backupedfiles));
            }
        }

        protected void OnNeedFilesFinished(BackupedFilesEventArgs e)
        {
            // Reads the delegate once so an unsubscribe between the null check and the call cannot
            // make it null.
            var handler = this.NeedFilesFinished;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion

        public AMDevice Device
        {
            get
            {
                // Returns null until a task is attached, whereas Source dereferences backupTask
                // with no check.
                if (backupTask != null) 
                {
                    return backupTask.Device;
                }
                return null;
            }
        }
        /// <summary>
        /// 备份的源目录（备份数据的设备）
        /// </summary>
        public IDirectoryInfo Source
        {
            get { return backupTask.Source; }
        }
        /// <summary>
        /// 备份任务
        /// </summary>
        public HandlableBackupTask BackupTask
        {
            get { return backupTask; }
        }
        /// <summary>
        /// 配对文件(OriginalFileID,localVirtualPath+localFileName)
        /// </summary>
        public IDictionary<string, string> NeedFiles
        {
            get { return this.needfiles; }
        }
        /// <summary>
        /// 需包含的目录
        /// </summary>
        public IDictionary<string, string> IncludeDirs
        {
            get { return includeDirs; }
        }
        /// <summary>
        /// 配对文件的备份情况(FileID,BackupedFileInfo)
        /// </summary>
        public Dictionary<string, BackupedFileInfo> BackupedFiles
        {
            get { return backupedfiles; }
        }
    }
}
