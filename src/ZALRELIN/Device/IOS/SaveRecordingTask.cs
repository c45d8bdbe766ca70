/*
 * Saves recording changes to an iOS device by editing the recordings database inside a local
 * backup and restoring that backup. AddTasks turns each sync item into a build record and marks it
 * deleted when the action is Remove. OnWork finds the database in the device's backup folder, and
 * UpdateDB lets each item task apply its change and commits. If any item changed,
 * UploadFilesByBackup adds a record for every recording, creating empty files for new ones. It
 * then builds the backup into the restore folder and restores it unless the device is already in
 * restore mode. SaveRecordingsItemTask applies one item's action and fires its completion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    internal class SaveRecordingTask : AsyncTask
    {
        RecordingManageriOS15 owner;
        ICollection<RecordingSyncTask> tasks;
        /// <summary>
        /// AddTasks and InitRecording both append to this list, and RecordingMbdbBuildTask receives
        /// the result.
        /// </summary>
        readonly List<RecordingBuildRecord> recordingFilesList;

        public SaveRecordingTask(RecordingManageriOS15 owner, SyncCompletedHandler itemCompleted, object userState) : base(itemCompleted, userState)
        {
            this.owner = owner;
            recordingFilesList = new List<RecordingBuildRecord>();
        }
        public void AddTasks(ICollection<RecordingSyncTask> syncTasks)
        {
            tasks = syncTasks;
            foreach (RecordingSyncTask task in syncTasks)
            {
                if (task.DataItem is IRecordingMedia)
                {
                    IRecordingMedia item = (IRecordingMedia)task.DataItem;
                    RecordingBuildRecord record = new RecordingBuildRecord();
                    record.localPath = item.Path;
                    record.needHash = true;
                    record.isDeleted = false;
                    if (task.Action == SyncItemAction.Remove)
                    {
                        record.isDeleted = true;
                    }

                    // Each record is placed at Library/Recordings/<item file name> on the device.
                    record.relativePath = UnixPath.Combine("Library/Recordings", item.FileName);
                    recordingFilesList.Add(record);
                }
            }
        }

        /// <summary>
        /// Per-item errors are logged and only drop that item's record, and the loop goes on. Only
        /// an exception outside the per-item block makes this return false.
        /// </summary>
        bool InitRecording()
        {
            try
            {
                foreach (IRecordingMedia item in owner.Recordings)
                {
                    bool success = true;

                    try
                    {
                        // For a new item, any existing local file is deleted and an empty file is
                        // created at its path.
                        if (item.ItemState == DataItemState.New)
                        {
                            if (File.Exists(item.Path))
                            {
                                File.Delete(item.Path);
                            }
                            using (FileStream file = new FileStream(item.Path, FileMode.Create))
                            {
                                file.Close();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Loger.WriteLine("Recording failed: " + item.Title, e);
                        success = false;
                    }
                    if (success)
                    {
                        RecordingBuildRecord record = new RecordingBuildRecord();
                        string fileName = UnixPath.GetFileName(item.FileName);
                        // The name falls back to the path's file name, and a missing extension
                        // appends "m4a". FileName "Memo" with Path "/tmp/Memo" gives "Memo.m4a".
                        // With Path "/tmp/x.m4a", the extension is found on the path, nothing is
                        // appended, and the name stays "Memo".
                        if (string.IsNullOrEmpty(fileName)) fileName = UnixPath.GetFileName(item.Path);
                        string extension = UnixPath.GetExtensionWithoutDot(item.FileName);
                        if (string.IsNullOrEmpty(extension)) extension = UnixPath.GetExtensionWithoutDot(item.Path);
                        if (string.IsNullOrEmpty(extension))
                        {
                            extension = "m4a";
                            fileName = string.Format("{0}.{1}", fileName, extension);
                        }
                        record.relativePath = UnixPath.Combine("Library/Recordings", fileName);
                        record.localPath = item.Path;
                        record.needHash = true;

                        recordingFilesList.Add(record);
                    }

                }
                return true;
            }
            catch (Exception e)
            {
                Loger.WriteLine("InitRecording failed: ", e);
                return false;
            }
        }
        bool UploadFilesByBackup(AMDevice baseDevice, string dbPath)
        {
            // If InitRecording fails, nothing is built or restored.
            if (!InitRecording()) return false;
            // If the build task fails, this stays false and the method reports failure, with no
            // restore run.
            bool success = false;

            IOSDevice device = owner.Device;
            // The source is the default iOS backup folder plus the device UDID, and the output is
            // the restore folder plus the UDID.
            string sourceFolder = PathUtils.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder, baseDevice.UDID);
            MutableDirectoryInfo outFolder = new MutableDirectoryInfo(PathUtils.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSRestoreFolder, baseDevice.UDID));
            MutableDirectoryInfo physicalFolder = new MutableDirectoryInfo(sourceFolder);
            RecordingMbdbBuildTask buildTask = new RecordingMbdbBuildTask(device, physicalFolder, outFolder, recordingFilesList, dbPath, null, null);

            if (ExecuteTask(buildTask))
            {
                // In restore mode a successful build is enough. Otherwise the result is that of
                // the restore task.
                if (device.IsRestoreMode)
                {
                    success = true;
                }
                else
                {
                    success = ExecuteTask(device.RestoreManager.GetRestoreTask(outFolder, physicalFolder, null, null));
                }
            }

            return success;
        }
        bool UpdateDB(AMDevice baseDevice, string dbPath)
        {
            bool needUpload = false;

            using (IOSRecordingDB db = new IOSRecordingDB(dbPath, baseDevice.Info.ProductVersion))
            {
                // If the database is missing or no tasks were added, no item is prepared and the
                // commit still runs.
                if (db.Exists && tasks != null)
                {
                    // With 2 tasks this gives 3 steps: two prepares, plus the IncStep after the
                    // upload.
                    StepCount = tasks.Count + 1;
                    foreach (RecordingSyncTask itemTask in tasks)
                    {
                        if (IsCancelled) break;
                        bool result = itemTask.Prepare(db);
                        needUpload |= result;
                        IncStep();
                    }
                }
                else
                {
                    needUpload = false;
                }
                db.Commit();
                if (needUpload)
                {
                    needUpload = UploadFilesByBackup(baseDevice, dbPath);
                    IncStep();
                }
            }

            return needUpload;
        }

        bool UpdateAndUpload(AMDevice baseDevice)
        {
            bool needUpload = false;
            // The database is found by combining the device's backup folder with the backup path
            // of the fixed file id.
            string dbPath = PathUtils.Combine(PathUtils.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder, baseDevice.UDID), owner.Device.BaseDevice.GetBackupFilePath("b39e461eaa52a8cc6117e343be5f7abc6bd9fca4"));
            try
            {
                needUpload = UpdateDB(baseDevice, dbPath);
            }
            catch (Exception e)
            {
                // Any exception from updating or uploading is logged and treated as no upload.
                Loger.WriteLine("RecordingSyncTask UpdateAndUpload failed:", e);
                needUpload = false;
            }
            return needUpload;
        }

        protected override bool OnWork(object workUserState)
        {
            // The && short-circuits, so base.OnWork runs only when the update and upload returned
            // true.
            return UpdateAndUpload(owner.Device.BaseDevice) && base.OnWork(workUserState);
        }
    }
    internal class SaveRecordingsItemTask : RecordingSyncTask, ITransactionAsyncTask
    {
        public SaveRecordingsItemTask(RecordingiOS15Item item, SyncItemCompletedHandler itemCompleted, object userState)
            : base(item, itemCompleted, userState)
        {
        }


        /// <summary>
        /// Success means UpdateItem returned a value above zero. Completion fires here with that
        /// result, and the result is returned so the caller can OR it into needUpload.
        /// </summary>
        public override bool Prepare(IIOSRecordingDB db)
        {
            RecordingiOS15Item item = DataItem;
            IsSuccess = db.UpdateItem(item, Action) > 0;
            FireCompleted(IsSuccess);
            return IsSuccess;
        }

        public RecordingiOS15Item DataItem
        {
            // The cast goes through IDataItem and throws InvalidCastException if the stored item
            // is not a RecordingiOS15Item.
            get { return (RecordingiOS15Item)(IDataItem)base.DataItem; }
        }

        public bool WithCount
        {
            // True only for the Add action.
            get { return Action == SyncItemAction.Add; }
        }


    }
}
