/*
 * Gives access to an iOS device's task queue and media database. Queue calls pass straight through
 * to TaskQueue. The upload path works differently: it collects the queued FileTransferTask items
 * into pendingUploads and runs them as one batch subtask. Afterwards it reloads the device's media
 * database and copies the device-side records back onto each uploaded MediaFile and into the
 * library. PrepareUpload has to run before FinishUpload or UpdateUploadedRecords, because both
 * only act on the collection it stores, and syncRoot guards the lazily created database and backs
 * Lock and Unlock.
 */
using System;
using System.Collections.Generic;
using Syromex.My.Manage.Device;

namespace Syromex.My.Manage.IOSDevice
{
    internal class IOSDatabaseAccess
    {
        private IOSDeviceContext device;
        private TaskQueue taskQueue;
        private MediaLibrary library;
        /// <summary>
        /// Cached by the first GetMediaDatabase call on a device whose major version is 5 or
        /// higher; otherwise it stays null.
        /// </summary>
        private IMediaDatabase mediaDatabase;
        private object syncRoot;
        /// <summary>
        /// Set by PrepareUpload and cleared by FinishUpload; UpdateUploadedRecords does nothing
        /// while it is null.
        /// </summary>
        private ICollection<FileTransferTask> pendingUploads;

        /// <summary>
        /// Same as RunTasks, but reports true unconditionally.
        /// </summary>
        public bool RunAllTasks()
        {
            taskQueue.RunAll();
            return true;
        }

        public void RunTasks()
        {
            taskQueue.RunAll();
        }

        public TaskHandle StartTasks()
        {
            // Passes -1 as the count, with no callback and no user data.
            return StartTasks(-1, null, null);
        }

        public TaskHandle StartTasks(int count, SyncCompletedHandler syncDoneCallback, object userData)
        {
            return taskQueue.Start(count, syncDoneCallback, userData);
        }

        internal void AddTask(ITask task)
        {
            taskQueue.Add(task);
        }

        internal void RemoveTask(ITask task)
        {
            taskQueue.Remove(task);
        }

        public TaskHandle StartUpload(SyncCompletedHandler syncDoneCallback, object userData)
        {
            return taskQueue.StartUpload(syncDoneCallback, userData);
        }

        private bool PrepareUpload(ITask task, object userData)
        {
            bool result = true;
            // Kept in the field as well as the local so FinishUpload can later refresh these same
            // tasks' records; with an empty collection no batch runs and true is returned.
            ICollection<FileTransferTask> uploads = pendingUploads = taskQueue.GetTasks<FileTransferTask>();
            if (uploads.Count > 0)
            {
                // The batch task is disposed as soon as the subtask returns or throws.
                using (MediaUploadBatchTask batchTask = new MediaUploadBatchTask(device, uploads, library, null, null))
                {
                    result = task.RunSubTask(batchTask, 1d);
                }
            }
            return result;
        }

        public TaskHandle StartDownload(SyncCompletedHandler syncDoneCallback, object userData)
        {
            return taskQueue.StartDownload(syncDoneCallback, userData);
        }

        private bool FinishUpload(ITask task, object userData)
        {
            // The cast throws InvalidCastException if the task is not a TaskBase; records are
            // refreshed only when the task was not canceled.
            if (!((TaskBase)task).TaskCanceled)
            {
                UpdateUploadedRecords(task);
            }
            // Cleared even after cancellation, so a later UpdateUploadedRecords call finds nothing
            // to process.
            pendingUploads = null;
            return true;
        }

        /// <summary>
        /// Reloads the media database from the device and refreshes the records of the uploaded media.
        /// </summary>
        /// <param name="task"></param>
        internal void UpdateUploadedRecords(ITask task)
        {
            ICollection<FileTransferTask> uploads = pendingUploads;
            if (uploads != null)
            {
                try
                {
                    MediaDatabaseDownloadTask downloadTask = new MediaDatabaseDownloadTask(library, null, null);
                    // If the database download subtask fails, no record is touched and nothing is
                    // logged.
                    if (task.RunSubTask(downloadTask))
                    {
                        using (IMediaDatabase database = downloadTask.Database)
                        {
                            MediaRecordTable records = database.GetRecordTable();
                            foreach (FileTransferTask upload in uploads)
                            {
                                IOSMediaUploadTask uploadTask = upload as IOSMediaUploadTask;
                                if (uploadTask != null)
                                {
                                    MediaFile media = uploadTask.Media;
                                    if (media != null)
                                    {
                                        // Uploads are matched to device records by PersistentId;
                                        // an upload with no matching record keeps its current
                                        // values.
                                        MediaFile.MediaRecord record = records.FindRecord(media.PersistentId);
                                        if (record != null)
                                        {
                                            // Apply runs between BeginUpdate and EndUpdate, and
                                            // only then does Save persist the merged record.
                                            media.BeginUpdate();
                                            media.Apply(record);
                                            media.EndUpdate();
                                            media.Save();
                                        }
                                    }
                                }
                            }
                            // Runs after the per-file loop over the full record table, so the
                            // whole library is reconciled, not only the uploaded files.
                            MediaLibraryUpdater updater = new MediaLibraryUpdater(library, records);
                            updater.Run();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure is logged and swallowed; records already saved in the loop stay
                    // saved.
                    Logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// Lock and Unlock must be paired on the same thread, since Monitor.Exit throws when the
        /// caller does not hold syncRoot; GetMediaDatabase uses the same lock.
        /// </summary>
        public void Lock()
        {
            System.Threading.Monitor.Enter(syncRoot);
        }

        public void Unlock()
        {
            System.Threading.Monitor.Exit(syncRoot);
        }

        /// <summary>
        /// Obtains the media database of the device, or null when the device's iOS version is older than 5.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public IMediaDatabase GetMediaDatabase(string path)
        {
            lock (syncRoot)
            {
                if (mediaDatabase == null)
                {
                    // The version check runs only while nothing is cached; below version 5 it
                    // repeats on every call and null is returned without caching anything.
                    if (device.DeviceInfo.ProductVersion.Major >= 5)
                    {
                        // path is used only here, so later calls return the first database
                        // whatever path they pass.
                        mediaDatabase = new IOSMediaDatabase(device, path);
                    }
                    else
                    {
                        return null;
                    }
                }
                return mediaDatabase;
            }
        }

        public MediaLibrary Library
        {
            get
            {
                return library;
            }
            set
            {
                library = value;
            }
        }

        public TaskQueue Tasks
        {
            get
            {
                return taskQueue;
            }
        }
    }
}
