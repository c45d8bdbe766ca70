/*
 * Loads a device's mobile backup manifest database and turns it into in-memory backup items for a
 * session. AFCMobileBackupDeviceOperation makes sure the manifest file is present locally,
 * fetching it from the device unless a recent copy can be reused, and then exposes the paths it
 * resolved. The size, full-sync, directory and file operations each run it as a sub-step through
 * PerformStep and then read the manifest with DBManager. The three sync operations mark the
 * collection they fill as Syncing when they are constructed, and as Completed or Error when they
 * finish. Most readers hold the MobileBackupAgent object lock while the database is open and
 * release it in a finally block.
 */
using System;
using System.IO;
using System.Collections.Generic;

using ZALRELIN.Device.LocalStorage;
using ZALRELIN.Device.IOS.FileSystems;
using ZALRELIN.Data;
using ZALRELIN.Data.Objects;

using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Serialization.Property;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Locks the session's Domains.SyncRoot while it works, so device operations for the same
    /// session run one at a time.
    /// </summary>
    internal sealed class AFCMobileBackupDeviceOperation : TaskWorker
    {
        private MobileBackupSession session;
        /// <summary>
        /// This field and ManifestDbFilePath are filled by GetDatabasePaths inside DoInBackGround,
        /// and the two properties below read them afterwards.
        /// </summary>
        private string BackupPath;
        private string ManifestDbFilePath;
        /// <summary>
        /// When true, the ten-minute reuse check is skipped and the manifest is always fetched from
        /// the device again.
        /// </summary>
        private bool retryCoun;
        private bool addSrcPath;

        public AFCMobileBackupDeviceOperation(MobileBackupSession session, bool retry, bool alt, SyncCompletedHandler handler, object userData)
            : base(handler, userData)
        {
            this.session = session;
            retryCoun = retry;
            addSrcPath = alt;
        }

        /// <summary>
        /// Returns true only when the manifest exists and holds at least 1024 bytes after the
        /// optional transfer. A smaller file counts as failure even if the transfer step itself
        /// ran.
        /// </summary>
        protected override bool DoInBackGround(object arg)
        {
            bool result = false;

            lock (session.Domains.SyncRoot)
            {
                base.TotalSteps = 1;
                AMDeviceImp amDevice = session.Device;
                AMDeviceInfo deviceInfo = amDevice.DeviceInfo;
                string backupName = "backup-name";
                string relativeDBPath;
                BackupUtil.GetDatabasePaths(deviceInfo, backupName, out relativeDBPath, out BackupPath, out ManifestDbFilePath);
                bool cache = false;
                // FileInfo caches the file's state the first time it is queried, which is why
                // Refresh is called after the transfer.
                FileInfo fileInfo = new FileInfo(ManifestDbFilePath);
                if (!retryCoun)
                {
                    DateTime now = DateTime.Now;
                    TimeSpan interval = TimeSpan.FromMinutes(10);
                    // A manifest is reused when it exists, holds at least 1024 bytes, and was
                    // created or last written within ten minutes. For example, a 4096-byte file
                    // written 3 minutes ago skips the transfer, while one created an hour ago and
                    // last written 12 minutes ago is fetched again.
                    cache = (fileInfo.Exists
                        && fileInfo.Length >= 1024
                        && ((now - fileInfo.CreationTime) <= interval
                        || (now - fileInfo.LastWriteTime) <= interval));
                }
                if (!cache)
                {
                    // The request data is this device's local folder: the backup settings root
                    // joined with the device's unique id.
                    string requestData = StringUtil.CombinePath(BackupSettings.RootPath, deviceInfo.UniqueId);
                    AFCMobileBackupFileTransferRequest req = new AFCMobileBackupFileTransferRequest(deviceInfo,
                        AMDeviceResKey.MobileBackupAgent, requestData, null, AppraisalType.Undefined);
                    base.PerformStep(req, null, 0, 1d);
                    // The session keeps the file path list gathered by the transfer. The full sync
                    // fills this list itself when it is null or empty.
                    session.FilePaths = req.FilePaths;
                    // Without Refresh, Exists and Length would still show the state that was read
                    // during the cache check, before the transfer ran.
                    fileInfo.Refresh();
                }
                result = fileInfo.Exists && !(fileInfo.Length < 1024);
            }
            return result;
        }
        /// <summary>
        /// Valid only after DoInBackGround has run; before that, both properties return null.
        /// </summary>
        public string DataBaseFileName
        {
            get
            {
                return ManifestDbFilePath;
            }
        }
        public string BackupPathValue
        {
            get
            {
                return BackupPath;
            }
        }
    }
    /// <summary>
    /// Reads only the file count and the total size from the manifest into the session's progress,
    /// without building any directory, file or message items.
    /// </summary>
    internal sealed class AFCMobileBackupSizeOperation : TaskWorker
    {
        private BackupDomainCollection backup;
        private bool addSrcPath;

        public AFCMobileBackupSizeOperation(BackupDomainCollection backup, bool addSrcPath, SyncCompletedHandler handler, object userData)
            : base(handler, userData)
        {
            this.backup = backup;
            this.addSrcPath = addSrcPath;
        }

        /// <summary>
        /// Returns false at once when the device data client cannot be locked. Otherwise it
        /// refreshes the manifest as a sub-step with weight UpdateStep minus 0.1, then reads the
        /// totals with the full UpdateStep.
        /// </summary>
        protected override bool DoInBackGround(object arg)
        {
            bool flag = false;
            AMDeviceImp deviceImp = backup.Session.Device;
            AMDeviceInfo deviceInfo = deviceImp.DeviceInfo;
            DeviceDataClient dataClient = deviceImp.DataClient;
            flag = dataClient.TryLock(this, 0.9);
            if (!flag)
            {
                return false;
            }
            // addSrcPath is passed as the retry parameter and false as alt. So when addSrcPath is
            // false, a manifest written in the last ten minutes is reused instead of fetched.
            AFCMobileBackupDeviceOperation obj = new AFCMobileBackupDeviceOperation(backup.Session, this.addSrcPath, false, null, AppraisalType.Undefined);
            bool isFinally = PerformStep(obj, null, 0, base.UpdateStep - 0.1);
            if (isFinally)
            {
                string dataBasePath = obj.DataBaseFileName;
                string backUpPath = obj.BackupPathValue;
                flag = ReadBackupSize(deviceInfo, backUpPath, dataBasePath, base.UpdateStep);
            }
            return flag;
        }

        /// <summary>
        /// Holds the MobileBackupAgent object lock while the database is open, and the finally
        /// block releases it even when opening or reading throws. When the database does not open,
        /// it returns false and leaves the progress untouched.
        /// </summary>
        private bool ReadBackupSize(AMDeviceInfo deviceInfo, string backUpPath, string dataBasePath, double updateStep)
        {
            bool flag = false;
            deviceInfo.LockObject(AMDeviceResKey.MobileBackupAgent);
            try
            {
                using (DBManager db = BackupUtil.OpenDatabase(deviceInfo, dataBasePath, false))
                {
                    if (db.IsOpen)
                    {
                        int fileCount = db.GetFileCountInOneQueryNumber();
                        long totalSize = db.ReadTotalFileSize();
                        BackupProgressInfo progress = backup.Progress;
                        progress.FileCount = fileCount;
                        progress.TotalSize = totalSize;
                        progress.IsCompleted = false;
                        base.QuickPerformStep(updateStep);
                        flag = true;
                    }
                }
            }
            finally
            {
                deviceInfo.UnlockObject(AMDeviceResKey.MobileBackupAgent);
            }
            return flag;
        }
    }
    /// <summary>
    /// Rebuilds the whole domain tree from the manifest: every directory, each directory's files
    /// and each file's messages, with progress spread across them.
    /// </summary>
    internal sealed class AFCMobileBackupFullSyncOperation : TaskWorker
    {
        private BackupDomainCollection backup;
        private bool addSrcPath;

        public AFCMobileBackupFullSyncOperation(BackupDomainCollection backup, bool addSrcPath, SyncCompletedHandler handler, object userData)
            : base(handler, userData)
        {
            this.backup = backup;
            this.addSrcPath = addSrcPath;
            // The state is set in the constructor, so the collection reads Syncing from the moment
            // the worker is created, before the background work starts.
            backup.SyncState = SyncState.Syncing;
        }

        /// <summary>
        /// Holds the Domains.SyncRoot monitor of the device's backup session for the whole load.
        /// Enter and Exit are paired through try/finally, so each early return below still releases
        /// it.
        /// </summary>
        protected override bool DoInBackGround(object arg)
        {
            bool flag = false;
            AMDeviceImp deviceImp = backup.Session.Device;
            AMDeviceInfo deviceInfo = deviceImp.DeviceInfo;
            object dataClient = deviceImp.BackupSession.Domains.SyncRoot;
            System.Threading.Monitor.Enter(dataClient);
            try
            {
                // A collection that is already Completed is left untouched and reported as
                // success. This early return skips base.DoInBackGround.
                if (backup.SyncState == SyncState.Completed)
                {
                    return true;
                }
                // Clearing first means a repeated sync replaces the directories instead of
                // appending duplicates.
                backup.ListClear();
                DeviceDataClient amDevice = deviceImp.DataClient;
                flag = amDevice.TryLock(this, 0.7, true);
                if (!flag)
                {
                    // A failed lock moves the collection from Syncing to Error before returning.
                    backup.SyncState = SyncState.Error;
                    return false;
                }
                // addSrcPath serves as the retry flag and alt is true. The manifest sub-step gets
                // the weight UpdateStep minus 0.2.
                AFCMobileBackupDeviceOperation obj = new AFCMobileBackupDeviceOperation(backup.Session, this.addSrcPath, true, null, AppraisalType.Undefined);
                bool isFinally = PerformStep(obj, null, 0, base.UpdateStep - 0.2);
                if (isFinally)
                {
                    string dataBasePath = obj.DataBaseFileName;
                    string backUpPath = obj.BackupPathValue;
                    flag = BackupAllMobileFiles(deviceInfo, backUpPath, dataBasePath, base.UpdateStep);
                }
                if (flag)
                {
                    backup.SyncState = SyncState.Completed;
                }
                else
                {
                    backup.SyncState = SyncState.Error;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(dataClient);
            }
            // Because && stops at a false flag, base.DoInBackGround runs only when the load
            // succeeded.
            return flag && base.DoInBackGround(arg);
        }

        /// <summary>
        /// Holds the MobileBackupAgent object lock for the whole read and attaches directories,
        /// files and messages bottom-up. It returns false without touching the collection when the
        /// database does not open.
        /// </summary>
        private bool BackupAllMobileFiles(AMDeviceInfo deviceInfo, string backUpPath, string dataBasePath, double updateStep)
        {
            bool flag = false;
            deviceInfo.LockObject(AMDeviceResKey.MobileBackupAgent);
            try
            {
                using (DBManager db = BackupUtil.OpenDatabase(deviceInfo, dataBasePath, false))
                {
                    if (db.IsOpen)
                    {
                        // Device paths are collected only when the session's list is null or
                        // empty, so a list already gathered by the transfer is kept as it is.
                        bool collectPaths = false;
                        IList<string> filePaths = backup.Session.FilePaths;
                        if (filePaths == null)
                        {
                            collectPaths = true;
                            filePaths = new List<string>();
                        }
                        else
                        {
                            collectPaths = filePaths.Count == 0;
                        }
                        int fileCount = db.GetFileCountInOneQueryNumber();
                        long totalSize = db.ReadTotalFileSize();
                        BackupProgressInfo progress = backup.Progress;
                        progress.FileCount = fileCount;
                        progress.TotalSize = totalSize;
                        progress.IsCompleted = false;
                        // Two ticks of 0.05 times updateStep follow the totals and the directory
                        // list. Then an absolute 0.1 is taken off the remaining budget.
                        base.QuickPerformStep(0.05 * updateStep);
                        IList<DirectoryRecord> directoryRecords = db.ReadDirectoryRecord();
                        base.QuickPerformStep(0.05 * updateStep);
                        updateStep -= 0.1;
                        // Each directory gets one tick after its file records are read and one
                        // after all its files are attached, and each file gets one tick; hence
                        // fileCount plus twice the directory count. Example: updateStep 1.0
                        // becomes 0.9, and with 3 directories and 8 files the step is 0.9 / 14,
                        // about 0.064. The 14 ticks add up to 0.9 when fileCount matches the
                        // records read.
                        double step = updateStep / (fileCount + directoryRecords.Count * 2);
                        foreach (DirectoryRecord current in directoryRecords)
                        {
                            BackupDirectoryItem directory = new BackupDirectoryItem(backup.Session, current);
                            IList<BackupFileRecord> fileRecords = db.ReadBackupFileInfo(directory);
                            base.QuickPerformStep(step);
                            foreach (BackupFileRecord current2 in fileRecords)
                            {
                                BackupFileItem file = new BackupFileItem(directory, current2);
                                IList<MessageRecord> messageRecords = db.ReadBackupMessageInfo(file, backUpPath, true);
                                foreach (MessageRecord current3 in messageRecords)
                                {
                                    BackupMessageInfo message = new BackupMessageInfo(file, current3);
                                    // Each message is attached to its file before UpdateState is
                                    // called on it. When paths are being collected, its device
                                    // path is recorded too.
                                    file.Messages.ListAdd(message);
                                    message.UpdateState();
                                    if (collectPaths)
                                    {
                                        filePaths.Add(message.DevicePath);
                                    }
                                }
                                // A file joins its directory and is updated only after all of its
                                // messages are attached. Marking Messages as Completed records
                                // that its message list has already been filled.
                                directory.Files.ListAdd(file);
                                file.UpdateState();
                                file.Messages.SyncState = SyncState.Completed;
                                base.QuickPerformStep(step);
                            }
                            // Directories follow the same order: files first, then attach, update
                            // and mark Files as Completed.
                            backup.ListAdd(directory);
                            directory.UpdateState();
                            directory.Files.SyncState = SyncState.Completed;
                            base.QuickPerformStep(step);
                        }
                        if (collectPaths)
                        {
                            // The collected list replaces the session's null or empty one. The
                            // restorer's RestoreAll path later reads these device paths from the
                            // session.
                            backup.Session.FilePaths = filePaths;
                        }
                        flag = true;
                    }
                }
            }
            finally
            {
                deviceInfo.UnlockObject(AMDeviceResKey.MobileBackupAgent);
            }
            return flag;
        }
    }
    /// <summary>
    /// Loads the files of one directory into a BackupFileCollection, or the files of the whole
    /// manifest when LoadAllFiles is set, each with its messages.
    /// </summary>
    internal sealed class AFCMobileBackupDirectorySyncOperation : TaskWorker
    {
        private BackupFileCollection files;
        private bool addSrcPath;

        public AFCMobileBackupDirectorySyncOperation(BackupFileCollection files, bool addSrcPath, SyncCompletedHandler handler, object userData)
            : base(handler, userData)
        {
            this.files = files;
            this.addSrcPath = addSrcPath;
            files.SyncState = SyncState.Syncing;
        }

        protected override bool DoInBackGround(object arg)
        {
            bool flag = false;
            // The two steps are one PerformOneStep after the data client lock and one for the
            // manifest sub-step.
            base.TotalSteps = 2;
            // Clearing first means a reload replaces the files instead of adding them a second
            // time.
            files.ListClear();
            AMDeviceImp deviceImp = files.Directory.Session.Device;
            AMDeviceInfo deviceInfo = deviceImp.DeviceInfo;
            BackupDirectoryItem directory = files.Directory;
            DeviceDataClient dataClient = deviceImp.DataClient;
            dataClient.TryLock(this, 0d);
            base.PerformOneStep();
            // addSrcPath serves as the retry flag here as well, so a recent manifest can be reused
            // when it is false.
            AFCMobileBackupDeviceOperation obj = new AFCMobileBackupDeviceOperation(directory.Session, this.addSrcPath, true, null, AppraisalType.Undefined);
            bool isFinally = base.PerformStep(obj);
            if (isFinally)
            {
                string dataBasePath = obj.DataBaseFileName;
                string backUpPath = obj.BackupPathValue;
                flag = LoadDirectoryFiles(deviceInfo, dataClient, directory, backUpPath, dataBasePath);
            }
            if (flag)
            {
                files.SyncState = SyncState.Completed;
            }
            else
            {
                files.SyncState = SyncState.Error;
            }
            return flag && base.DoInBackGround(arg);
        }

        /// <summary>
        /// Every file record is attached to the given directory, even when LoadAllFiles reads
        /// records from all directories. A file's Category comes from the installed application
        /// with the record's bundle id, and stays 0 when no such application is found.
        /// </summary>
        private bool LoadDirectoryFiles(AMDeviceInfo deviceInfo, DeviceDataClient dataClient, BackupDirectoryItem directory, string backUpPath, string dataBasePath)
        {
            bool flag = false;
            deviceInfo.LockObject(AMDeviceResKey.MobileBackupAgent);
            try
            {
                using (DBManager db = BackupUtil.OpenDatabase(deviceInfo, dataBasePath, false))
                {
                    if (db.IsOpen)
                    {
                        IList<BackupFileRecord> fileRecords;
                        if (files.LoadAllFiles)
                        {
                            fileRecords = db.ReadBackupFileInfo();
                        }
                        else
                        {
                            fileRecords = db.ReadBackupFileInfo(directory);
                        }
                        foreach (BackupFileRecord current in fileRecords)
                        {
                            int category = 0;
                            InstalledApplication application = dataClient.Applications.Find(current.BundleId);
                            if (application != null)
                            {
                                category = application.Category;
                            }
                            BackupFileItem file = new BackupFileItem(directory, current);
                            file.Category = category;
                            IList<MessageRecord> messageRecords = db.ReadBackupMessageInfo(file, backUpPath, true);
                            foreach (MessageRecord current2 in messageRecords)
                            {
                                BackupMessageInfo message = new BackupMessageInfo(file, current2);
                                file.Messages.ListAdd(message);
                                message.UpdateState();
                            }
                            // The file is added to the collection before UpdateState, and its
                            // Messages are marked Completed after all of them are attached.
                            files.ListAdd(file);
                            file.UpdateState();
                            file.Messages.SyncState = SyncState.Completed;
                        }
                        flag = true;
                    }
                }
            }
            finally
            {
                deviceInfo.UnlockObject(AMDeviceResKey.MobileBackupAgent);
            }
            return flag;
        }
    }
    /// <summary>
    /// Reloads the messages of a single file straight from the manifest into its
    /// BackupMessageCollection.
    /// </summary>
    internal sealed class AFCMobileBackupFileSyncOperation : TaskWorker
    {
        private BackupMessageCollection messages;
        private bool addSrcPath;

        public AFCMobileBackupFileSyncOperation(BackupMessageCollection messages, bool addSrcPath, SyncCompletedHandler handler, object userData)
            : base(handler, userData)
        {
            this.messages = messages;
            this.addSrcPath = addSrcPath;
            messages.SyncState = SyncState.Syncing;
        }

        protected override bool DoInBackGround(object arg)
        {
            bool flag = false;
            base.TotalSteps = 2;
            // Clearing first means the reload replaces the messages instead of appending them.
            messages.ListClear();
            AMDeviceImp deviceImp = messages.File.Directory.Session.Device;
            AMDeviceInfo deviceInfo = deviceImp.DeviceInfo;
            BackupFileItem file = messages.File;
            base.PerformOneStep();
            DeviceDataClient dataClient = deviceImp.DataClient;
            dataClient.TryLock(this, 0d);
            AFCMobileBackupDeviceOperation obj = new AFCMobileBackupDeviceOperation(file.Directory.Session, this.addSrcPath, true, null, AppraisalType.Undefined);
            bool isFinally = base.PerformStep(obj);
            // When the manifest step fails, the collection is marked Error, the database is not
            // opened and the method returns false.
            if (!isFinally)
            {
                messages.SyncState = SyncState.Error;
            }
            if (isFinally)
            {
                base.PerformOneStep();
                string dataBasePath = obj.DataBaseFileName;
                string backUpPath = obj.BackupPathValue;
                using (DBManager db = BackupUtil.OpenDatabase(deviceInfo, dataBasePath, false))
                {
                    if (db.IsOpen)
                    {
                        IList<MessageRecord> messageRecords = db.ReadBackupMessageInfo(file, backUpPath, true);
                        foreach (MessageRecord current in messageRecords)
                        {
                            BackupMessageInfo message = new BackupMessageInfo(file, current);
                            messages.ListAdd(message);
                            message.UpdateState();
                        }
                        messages.SyncState = SyncState.Completed;
                        flag = true;
                    }
                    else
                    {
                        // A database that does not open also ends in Error, so on this path the
                        // collection does not stay Syncing.
                        messages.SyncState = SyncState.Error;
                    }
                }
            }
            return flag && base.DoInBackGround(arg);
        }
    }
}
