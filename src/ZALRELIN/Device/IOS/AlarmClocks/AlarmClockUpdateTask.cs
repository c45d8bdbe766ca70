/*
 * Applies queued alarm-clock edits to a local copy of the database and pushes the result back to
 * the device. SaveAlarmClockTask opens AlarmClockDB in the device's backup folder and lets each
 * queued SyncAlarmClockAsyncTask change it through Prepare. It then commits, builds manifest
 * records with AlarmClockMbdbBuildTask and runs a restore. The item tasks only touch the open
 * database; opening, committing and uploading belong to SaveAlarmClockTask.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device.Base;
using ZALRELIN.Configuration;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.AlarmClocks
{
    abstract class SyncAlarmClockAsyncTask : SyncItemAsyncTask
    {
        public SyncAlarmClockAsyncTask(IDataItem dataItem, SyncItemCompletedHandler itemCompleted, object userState)
            : base(null, null, null, userState, itemCompleted, dataItem)
        {
        }

        /// <summary>
        /// Receives the already open database and returns whether this one change succeeded; the
        /// implementations below also store that result in IsSuccess.
        /// </summary>
        public abstract bool Prepare(IAlarmClockDB db);

    }

    class SaveAlarmClockItemTask : SyncAlarmClockAsyncTask, ITransactionAsyncTask
    {
        public SaveAlarmClockItemTask(AlarmClockItem item, SyncItemCompletedHandler itemCompleted, object userState)
            : base(item, itemCompleted, userState)
        {
        }

        public override bool Prepare(IAlarmClockDB db)
        {
            AlarmClockItem item = this.DataItem;
            // Success means at least one row was updated; a zero or negative count fails.
            IsSuccess = db.UpdateItem(item) > 0;
            return IsSuccess;
        }

        public new AlarmClockItem DataItem
        {
            get { return (AlarmClockItem)base.DataItem; }
        }

        public bool WithCount
        {
            get
            {
                // True only for an Alter action.
                return Action == SyncItemAction.Alter;
            }
        }
    }

    class ClearAllAlarmClockTask : SyncAlarmClockAsyncTask
    {
        private AlarmClockManager owner;
        public ClearAllAlarmClockTask(AlarmClockManager owner, SyncItemCompletedHandler itemCompleted, object userState)
            : base(null, itemCompleted, userState)
        {
            this.owner = owner;
        }
        public override bool Prepare(IAlarmClockDB db)
        {
            // Any non-negative count succeeds, so clearing an already empty store still counts as
            // success.
            IsSuccess = db.ClearAll() >= 0;
            return IsSuccess;
        }
    }

    class SaveAlarmClockTask : AsyncTask
    {
        private const string UploadMediaMobileRoot = "/../";
        private const string UploadAlarmClockDB12Path = "/../Library/Preferences/com.apple.mobiletimerd.plist";
        private const string UploadAlarmClockDBPath = "/../Library/Preferences/com.apple.mobiletimer.plist";
        private AlarmClockManager owner;
        private ICollection<SyncAlarmClockAsyncTask> tasks;

        public SaveAlarmClockTask(AlarmClockManager owner, ICollection<SyncAlarmClockAsyncTask> tasks, SyncCompletedHandler completed, Object userState)
            : base(completed, userState)
        {
            this.owner = owner;
            this.tasks = tasks;
        }

        bool UpdateAndUpload(AMDevice baseDevice)
        {
            // The same per-UDID backup folder that AlarmClockDBLoadTask reads the database from.
            var backup = PathUtils.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder, owner.Device.BaseDevice.UDID);
            return UpdateDB(baseDevice, backup);
        }

        bool UpdateDB(AMDevice baseDevice, string dbDir)
        {
            bool ret = true;
            using (AlarmClockDB db = new AlarmClockDB(dbDir, baseDevice.Info.ProductVersion, owner.Device.DeviceInfo.TimeZone, true))
            {
                if (db.Exists)
                {
                    // One step per queued task plus one for the upload: with 3 tasks, StepCount is
                    // 4.
                    StepCount = tasks.Count + 1;
                    foreach (var task in tasks)
                    {
                        // On cancel the remaining tasks are skipped, but changes already made are
                        // still committed below.
                        if (IsCancelled)
                            break;
                        var prepared = task.Prepare(db);
                        ret |= prepared;
                        IncStep();
                    }
                }
                else
                {
                    ret = false;
                }
                // Commit runs whether or not the database existed, and before the files are used
                // for the upload.
                db.Commit();
            }

            if (ret)
            {
                ret = UploadFilesByBackup(baseDevice);
                IncStep();
            }
            return ret;
        }

        bool UploadFilesByBackup(AMDevice baseDevice)
        {
            bool ret = true;
            ret = false;
            IOSDevice sdDevice = owner.Device;

            var backuppath = PathUtils.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder, baseDevice.UDID);
            var restoredir = new MutableDirectoryInfo(PathUtils.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSRestoreFolder, baseDevice.UDID));
            var setstoragepathtask = new MutableDirectoryInfo(backuppath);

            var buildTask = new AlarmClockMbdbBuildTask(sdDevice, setstoragepathtask, restoredir, null, null);
            // The backup folder is the build source and the restore folder is the storage, and the
            // restore task receives both. In restore mode, a successful build alone counts as
            // success and no restore task runs.
            if (base.ExecuteTask(buildTask))
            {
                if (sdDevice.IsRestoreMode)
                {
                    ret = true;
                }
                else
                {
                    ret = this.ExecuteTask(sdDevice.RestoreManager.GetRestoreTask(restoredir, setstoragepathtask));
                }
            }
            return ret;
        }

        protected override bool OnWork(object workUserState)
        {
            AMDevice baseDevice = owner.Device.BaseDevice;
            // base.OnWork runs only when the update and upload both succeeded.
            return UpdateAndUpload(baseDevice) && base.OnWork(workUserState);
        }
    }
}
