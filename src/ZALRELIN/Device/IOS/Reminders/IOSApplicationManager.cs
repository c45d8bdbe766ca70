/*
 * Reminder tasks built on AsyncTask that work against a copy of the device's calendar database
 * kept in the backup folder. RemindersDBLoadTask refreshes that copy when it is missing, empty or
 * older than the parent task's start, and records its size on the owning ReminderManager. On iOS
 * 13 and later, its two properties also find the local and iCloud reminder stores through the
 * backup's Manifest.db. ReminderDBRecoveryTask scans for deleted calendar event records and adds
 * those not already listed. Each SyncRemindersAsyncTask subclass applies one change through
 * Prepare, and SaveRemindersItemTask runs them against the copy, commits, and pushes the result to
 * the device through a restore, putting a file backup back if the update fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Configuration;

namespace ZALRELIN.Device.IOS.Reminders
{
    internal class RemindersDBLoadTask : AsyncTask
    {
        /// <summary>
        /// This name is passed to GetBackupFilePath to locate the calendar database file inside the
        /// backup folder.
        /// </summary>
        public const string CALENDARDB = "2041457d5fe04d39d0ab481178355df6781e6858";

        private ReminderManager owner;
        private SyncLoadKind loadKind;
        private Version osVersion;

        /// <summary>
        /// Caches the store paths found by the two iOS 13 properties. Each property fills whichever
        /// field matches the store it finds, so one lookup can also set the other.
        /// </summary>
        private string remindersiOS13iClouddb;
        private string remindersiOS13Localdb;
        #region public 構造
        public RemindersDBLoadTask(ReminderManager owner, SyncLoadKind loadKind, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.owner = owner;
            this.loadKind = loadKind;
            this.osVersion = owner.Device.BaseDevice.Info.ProductVersion;
        }

        /// <summary>
        /// Built only from the backup folder, the UDID and GetBackupFilePath, so the path is the
        /// same whether or not the file exists yet.
        /// </summary>
        public string RemindersDBPath
        {
            get
            {
                return PathUtils.Combine(PathUtils.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder, this.owner.Device.BaseDevice.UDID), this.owner.Device.BaseDevice.GetBackupFilePath(CALENDARDB));
            }
        }

        public string ReminidersDB13LocalPath
        {
            get
            {
                // Scans only on iOS 13 or later, and only while no local path is cached; below 13
                // the result stays null. If nothing is found, the scan repeats on every call,
                // because only a non-empty path stops it.
                if (this.osVersion.Major >= 13 && string.IsNullOrEmpty(this.remindersiOS13Localdb))
                {
                    string localManifestPath = PathUtils.Combine(Configuration.BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder, this.owner.Device.BaseDevice.UDID, "Manifest.db");
                    if (File.Exists(localManifestPath))
                    {
                        using (var manifest = new ZALRELIN.Common.Data.SqliteHelper(localManifestPath))
                        {
                            // Lists backed-up files (flags = 1) under the Reminders stores folder,
                            // leaving out one fixed fileID, ordered by relative path. When two
                            // stores have the same type, the later one in this order wins, because
                            // its path overwrites the field.
                            var items = manifest.ExecuteStringList("select fileID from Files where flags = 1 and fileID != 'cd0f54a864abf424e47de7b8910e9bdf44dfc6ea' and relativePath like '%Library/Reminders/Container_v1/Stores%' ORDER BY relativePath");
                            if (items != null && items.Count > 0)
                            {
                                foreach (var item in items)
                                {
                                    var dbPath = PathUtils.Combine(Configuration.BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder, this.owner.Device.BaseDevice.UDID, this.owner.Device.BaseDevice.GetBackupFilePath(item));
                                    // Opens each candidate and asks for its type. A file that
                                    // throws while opening or classifying is skipped by the empty
                                    // catch, and a type other than Cloud or Local leaves both
                                    // fields unchanged.
                                    try
                                    {
                                        using (Device.Base.ReminderDB sms = new Device.Base.ReminderDB(dbPath, this.osVersion))
                                        {
                                            var type = sms.GetReminderDBType();
                                            switch (type)
                                            {
                                                case Device.Base.ReminderDBType.Cloud:
                                                    this.remindersiOS13iClouddb = dbPath;
                                                    break;
                                                case Device.Base.ReminderDBType.Local:
                                                    this.remindersiOS13Localdb = dbPath;
                                                    break;
                                            }

                                            sms.Dispose();
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                            manifest.Close();
                        }
                    }
                }

                return this.remindersiOS13Localdb;
            }
        }


        public string ReminidersDB13iCloudPath
        {
            get
            {
                // Runs the same scan as ReminidersDB13LocalPath, but only when no iCloud path is
                // cached, so a device with only a local store rescans on every call.
                if (this.osVersion.Major >= 13 && string.IsNullOrEmpty(this.remindersiOS13iClouddb))
                {
                    string localManifestPath = PathUtils.Combine(Configuration.BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder, this.owner.Device.BaseDevice.UDID, "Manifest.db");
                    if (File.Exists(localManifestPath))
                    {
                        using (var manifest = new ZALRELIN.Common.Data.SqliteHelper(localManifestPath))
                        {
                            var items = manifest.ExecuteStringList("select fileID from Files where flags = 1 and fileID != 'cd0f54a864abf424e47de7b8910e9bdf44dfc6ea' and relativePath like '%Library/Reminders/Container_v1/Stores%' ORDER BY relativePath");
                            if (items != null && items.Count > 0)
                            {
                                foreach (var item in items)
                                {
                                    var dbPath = PathUtils.Combine(Configuration.BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder, this.owner.Device.BaseDevice.UDID, this.owner.Device.BaseDevice.GetBackupFilePath(item));
                                    try
                                    {
                                        using (Device.Base.ReminderDB sms = new Device.Base.ReminderDB(dbPath, this.osVersion))
                                        {
                                            var type = sms.GetReminderDBType();
                                            switch (type)
                                            {
                                                case Device.Base.ReminderDBType.Cloud:
                                                    this.remindersiOS13iClouddb = dbPath;
                                                    break;
                                                case Device.Base.ReminderDBType.Local:
                                                    this.remindersiOS13Localdb = dbPath;
                                                    break;
                                            }

                                            sms.Dispose();
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                            manifest.Close();
                        }
                    }
                }

                return this.remindersiOS13iClouddb;
            }
        }

        /// <summary>
        /// Reuses the backup copy when it is non-empty and was written after the parent task
        /// started. Otherwise it fetches the app-domain databases into the temp folder through
        /// GetUserDatabasesTask. It returns true only when the copy exists afterwards, and only
        /// then sets owner.DBSize.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            string path = this.RemindersDBPath;
            bool needsFetch;
            FileInfo info = new FileInfo(path);
            if (info.Exists && (info.Length > 0L))
            {
                needsFetch = info.LastWriteTime < base.ParentTaskStartTime;
            }
            else
            {
                needsFetch = true;
            }
            bool success = !needsFetch;
            if (needsFetch)
            {
                Protocols.AMDevice baseDevice = this.owner.Device.BaseDevice;
                string localFolder = PathUtils.Combine(IOSConfig.LocalTempPath, baseDevice.UDID);
                GetUserDatabasesTask task = new GetUserDatabasesTask(this.owner.Device, Protocols.AMDeviceResKey.WFAppDomain, localFolder);
                success = base.ExecuteTask(task, 1);
                // FileInfo keeps the state it read before the fetch, so without Refresh it would
                // still report the missing or stale file.
                info.Refresh();
            }
            if (success && info.Exists)
            {
                this.owner.DBSize = info.Length;
            }
            return (success && info.Exists);
        }
        #endregion
    }

    internal class ReminderDBRecoveryTask : AsyncTask
    {
        private ReminderManager owner;
        private string dbPath;
        #region public 構造
        public ReminderDBRecoveryTask(ReminderManager owner, string dbPath)
        {
            this.owner = owner;
            this.dbPath = dbPath;
        }

        /// <summary>
        /// Holds the device's app-domain resource lock for the whole scan, and the finally releases
        /// it even when Scan throws. Scan is pointed at the database's directory and passes each
        /// deleted calendar event to OnScanItem.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            owner.Device.BaseDevice.BeginLockRes(Protocols.AMDeviceResKey.WFAppDomain);
            try
            {
                Device.Recovery.IOSDBRecover.Scan<Device.Recovery.DRCalendarEvent>(Path.GetDirectoryName(dbPath), OnScanItem, Device.Recovery.IOSDBRecover.ScanType.Deleted, Device.Recovery.IOSDBRecover.ScanDBType.CalendarEvents);
                return true;
            }
            finally
            {
                owner.Device.BaseDevice.EndLockRes(Protocols.AMDeviceResKey.WFAppDomain);
            }
        }

        /// <summary>
        /// Treats a recovered record as a duplicate when its title, description, due time, end
        /// repeat time and list all equal those of an existing reminder. Each call walks the whole
        /// list, so the check also covers reminders added earlier in the same scan.
        /// </summary>
        bool Find(Device.Base.BaseIOSReminderRecord item)
        {
            string title = item.title;
            string type = item.list;
            string disc = item.description;
            DateTime firstDay = item.duetime;
            DateTime endDate = item.endrepeattime;

            foreach (var ev in owner.Reminders)
            {
                if (ev.Title == title && ev.Description == disc
                    && ev.DueTime == firstDay && ev.EndRepeatTime == endDate && ev.List == type)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A null item only advances progress. A non-null item is copied into a fresh record and
        /// added to owner.Reminders unless Find matches it. Progress is reported for every
        /// callback.
        /// </summary>
        void OnScanItem(Device.Recovery.DRCalendarEvent item, int percent)
        {
            if (item != null)
            {
                Device.Base.BaseIOSReminderRecord record = new Device.Base.BaseIOSReminderRecord();
                item.Fill(record);
                if (!Find(record))
                {
                    Reminder reminder = new Reminder(owner, record);
                    owner.Reminders.ListAdd(reminder);
                    reminder.AcceptChanges();
                }
            }

            OnProgress(percent);
        }
        #endregion
    }

    /// <summary>
    /// Base for a single change applied through Prepare. SaveRemindersItemTask calls Prepare with
    /// the open database in collection order, and each subclass sets IsSuccess from the database
    /// call's return value.
    /// </summary>
    abstract internal class SyncRemindersAsyncTask : SyncItemAsyncTask
    {

        public abstract bool Prepare(Device.Base.IReminderDB calldb);

        public SyncRemindersAsyncTask(IDataItem dataItem, SyncItemCompletedHandler itemCompleted, object userState)
            : base(null, null, null, userState, itemCompleted, dataItem)
        {
        }
    }  

    internal class SaveReminderTask : SyncRemindersAsyncTask, ITransactionAsyncTask
    {
        public SaveReminderTask(Reminder item, SyncItemCompletedHandler itemCompleted, object userState)
            : base(item, itemCompleted, userState)
        {
        }

        /// <summary>
        /// Success requires UpdateItem to return a positive count; zero or a negative value marks
        /// the task as failed.
        /// </summary>
        public override bool Prepare(Device.Base.IReminderDB db)
        {
            var item = this.DataItem;
            base.IsSuccess = db.UpdateItem(item) > 0;
            return base.IsSuccess;
        }

        public Reminder DataItem
        {
            get
            {
                return (Reminder)base.DataItem;
            }
        }

        /// <summary>
        /// True only for items whose action is New.
        /// </summary>
        public bool WithCount
        {
            get
            {
                return (this.Action == SyncItemAction.New);
            }
        }
    }

    internal class ClearAllRemindersListTask : SyncRemindersAsyncTask
    {
        private ReminderManager owner;

        public ClearAllRemindersListTask(ReminderManager owner, SyncItemCompletedHandler itemCompleted, object userState)
            : base(null, itemCompleted, userState)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Any result of zero or more counts as success, so clearing an empty database still
        /// succeeds; only a negative return value fails.
        /// </summary>
        public override bool Prepare(Device.Base.IReminderDB calldb)
        {
            base.IsSuccess = calldb.ClearAll() >= 0;

            return base.IsSuccess;
        }
    }

    internal class SaveRemindersItemTask : AsyncTask
    {
        private ReminderManager owner;
        private ICollection<SyncRemindersAsyncTask> tasks;

        /// <summary>
        /// Device-side upload targets for the database and its -shm and -wal companion files, all
        /// built on UploadMobileRoot. UploadFilesByAtc sends the local files to these paths.
        /// </summary>
        private const string UploadMobileRoot = "/../";
        private const string UPLOADDBPATH = UploadMobileRoot + "Library/Calendar/Calendar.sqlitedb";
        private const string UPLOADDBPATHSHM = UploadMobileRoot + "Library/Calendar/Calendar.sqlitedb-shm";
        private const string UPLOADDBPATHWAL = UploadMobileRoot + "Library/Calendar/Calendar.sqlitedb-wal";

        public SaveRemindersItemTask(ReminderManager owner, ICollection<SyncRemindersAsyncTask> tasks, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.owner = owner;
            this.tasks = tasks;
        }
        /// <summary>
        /// Backs up the local copy, applies the tasks and uploads, then settles the backup. On
        /// success the backup is deleted; on failure the reminders' SyncState is set to Failed and
        /// the old file is put back. If the backup itself failed, neither happens and the edited
        /// file stays. An exception from UpdateDB leaves result false, so the restore still runs
        /// before the exception propagates.
        /// </summary>
        private bool UpdateAndUpload(Protocols.AMDevice baseDevice)
        {
            bool result = false;
            // The copy the load read: Calendar.sqlitedb in the device's backup folder, which the
            // restore below takes its file from.
            string dbPath = PathUtils.Combine(PathUtils.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder, owner.Device.BaseDevice.UDID), owner.Device.BaseDevice.GetBackupFilePath(RemindersDBLoadTask.CALENDARDB));

            using (ZALRELIN.Common.FileBackupHelper backHelper = new ZALRELIN.Common.FileBackupHelper(dbPath))
            {
                bool backOK = backHelper.Backup();
                try
                {

                    result = this.UpdateDB(baseDevice, dbPath);
                }
                finally
                {
                    if (backOK)
                    {
                        if (result)
                            backHelper.Delete();
                        else
                        {
                            this.owner.Reminders.SyncState = SyncState.Failed;
                            backHelper.Restore();
                        }
                    }
                }
            }
            return result;
        }    

       /// <summary>
       /// Opens the copy as a ReminderDB and passes it to each task's Prepare in turn, with one
       /// progress step per task out of tasks.Count + 1. Cancellation stops further Prepare calls,
       /// but Commit still runs for changes already made, and also when the database doesn't exist.
       /// The upload runs only while result is true.
       /// </summary>
       private bool UpdateDB(Protocols.AMDevice baseDevice, string dbPath)
        {
            bool result = true;

            using (Device.Base.ReminderDB db = new Device.Base.ReminderDB(dbPath, baseDevice.Info.ProductVersion))
            {
                if (db.Exists)
                {
                    base.StepCount = tasks.Count + 1;
                    foreach (SyncRemindersAsyncTask task in tasks)
                    {
                        if (IsCancelled)
                            break;
                        bool res = task.Prepare(db);
                        result = result || res;
                        IncStep();
                    }
                }
                else
                    result = false;
                db.Commit();
            }
            if (result)
            {
                result = UploadFilesByBackup(baseDevice, dbPath);
            }
            return result;
        }

        /// <summary>
        /// Pushes the database and its -shm and -wal files through a LibrarySyncTask, then waits
        /// for the device to reboot if the push succeeded. Cancellation skips the upload and
        /// returns false, but the step count still advances.
        /// </summary>
        private bool UploadFilesByAtc(Protocols.AMDevice baseDevice, string dbPath)
        {
            bool result = false;
            List<Protocols.TransactionTask> uploadTasks = new List<Protocols.TransactionTask>();
            uploadTasks.Add(new Protocols.LibraryUploadTask(dbPath, UPLOADDBPATH, null));
            string shmPath = dbPath + "-shm";
            uploadTasks.Add(new Protocols.LibraryUploadTask(shmPath, UPLOADDBPATHSHM, null));
            string walPath = dbPath + "-wal";
            uploadTasks.Add(new Protocols.LibraryUploadTask(walPath, UPLOADDBPATHWAL, null));

            if (!IsCancelled)
            {
                Protocols.LibrarySyncTask lst = new Protocols.LibrarySyncTask(baseDevice, uploadTasks, null, null);
                lst.Start();
                result = WaitTaskDone(lst);
                if (result)
                {
                    this.owner.Device.RestoreManager.WaitReboot(this, true);
                }
            }
            IncStep();

            return result;
        }


        /// <summary>
        /// Builds the backup manifest from the backup folder and the restore folder, then runs a
        /// restore from them. A device already in restore mode counts as done once the manifest is
        /// built, and no restore task runs. If the manifest build fails, the method returns false.
        /// </summary>
        private bool UploadFilesByBackup(Protocols.AMDevice baseDevice, string smsDBPath)
        {
            bool result = true;
            result = false;

            IOSDevice iosdev = this.owner.Device;
            string backupMobileSyncfilepath = PathUtils.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder, baseDevice.UDID);

            var sourceFilesDir = new MutableDirectoryInfo(PathUtils.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSRestoreFolder, baseDevice.UDID));
            var backupFilesDir = new MutableDirectoryInfo(backupMobileSyncfilepath);
            Protocols.RemindersMbdbBuildTask createMbdb = new Protocols.RemindersMbdbBuildTask(iosdev, backupFilesDir, sourceFilesDir, null, null);
            if (ExecuteTask(createMbdb))
            {
                if (iosdev.IsRestoreMode)
                {
                    result = true;
                }
                else
                    result = ExecuteTask(iosdev.RestoreManager.GetRestoreTask(sourceFilesDir, backupFilesDir));

            }

            return result;
        }


        /// <summary>
        /// base.OnWork runs only after the update and upload succeed; a failure returns false at
        /// once.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            Protocols.AMDevice baseDevice = this.owner.Device.BaseDevice;
            if (!UpdateAndUpload(baseDevice))
                return false;
            return base.OnWork(workUserState);
        }    
    }

}
