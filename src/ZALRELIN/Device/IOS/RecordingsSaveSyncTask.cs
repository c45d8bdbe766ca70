/*
 * Sync task that collects recording items from a set of save tasks, keyed by id, and passes its
 * own completion on to each of those tasks. OnWork runs the base work only when UpdateAndUpload
 * reports true. UpdateDB lets each save task prepare against the recording database, commits it,
 * and uploads when any preparation reported a change.
 */
using System.Collections.Generic;


using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Contacts;

namespace ZALRELIN.Device.IOS
{
    internal class RecordingsSaveSyncTask : MobileSyncTask
    {
        readonly RecordingManager owner;
        /// <summary>
        /// Keyed by item Id, so a later item with the same id replaces the earlier one.
        /// </summary>
        Dictionary<long, RecordingMedia> items = new Dictionary<long, RecordingMedia>();
        ICollection<RecordingSyncTask> saveTasks;
        public RecordingsSaveSyncTask(RecordingManager owner, SyncCompletedHandler completed, object userState)
            : base(owner.Device.BaseDevice, completed, userState)
        {
            this.owner = owner;
        }

        public void AddRecordingItem(RecordingMedia item)
        {
            items[item.Id] = item;
        }
        public void AddTasks(ICollection<RecordingSyncTask> tasks)
        {
            // The collection is kept by reference. Tasks whose data item is not a RecordingMedia
            // add no item but still receive completion in OnCompleted.
            saveTasks = tasks;
            foreach (RecordingSyncTask task in tasks)
            {
                if (task.DataItem is RecordingMedia)
                {
                    AddRecordingItem((RecordingMedia)task.DataItem);
                }
            }
        }
        protected override void OnCompleted(SyncCompletedEventArgs e)
        {
            if (saveTasks != null)
            {
                // Each save task is completed with the same arguments before the base completion
                // runs.
                foreach (RecordingSyncTask task in saveTasks)
                {
                    task.FireCompleted(e);
                }
            }
            base.OnCompleted(e);
        }
        protected override bool OnWork(object workUserState)
        {
            // The && short-circuits, so base.OnWork is skipped whenever UpdateAndUpload returns
            // false.
            return UpdateAndUpload(owner.Device.BaseDevice) && base.OnWork(workUserState);
        }
        bool UpdateAndUpload(AMDevice baseDevice)
        {
            bool needUpload = false;
            return needUpload;
        }
        bool UpdateDB(AMDevice baseDevice, string dbPath)
        {
            bool needUpload = false;

            using (IIOSRecordingDB db = new IOSRecordingDB(dbPath, baseDevice.Info.ProductVersion))
            {
                if (db.Exists)
                {
                    // Reserves one step beyond the per-task steps this loop counts. Cancellation
                    // breaks out of the loop, but the commit below still runs.
                    StepCount = saveTasks.Count + 1;
                    foreach (RecordingSyncTask itemTask in saveTasks)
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
                // The commit runs even when the database is missing or the loop was cancelled.
                // Upload is attempted only if some Prepare returned true.
                db.Commit();
                if (needUpload)
                {
                    needUpload = UploadFilesByBackup(baseDevice);
                }
            }

            return needUpload;
        }

        bool UploadFilesByBackup(AMDevice baseDevice)
        {
            bool success = false;
            return success;
        }
    }
}
