/*
 * Writes queued call-log changes into the local copy of the call-history database and restores
 * that copy to the device, in the same shape as SaveBlockedListTask. UpdateAndUpload backs up the
 * file and takes its path from CallLogDBLoadTask.CalllogDBPath, so the same file the load read is
 * edited. UpdateDB opens it through CallLogDB.GetDB for the device's OS version, calls Prepare on
 * each task, commits, and then uploads through CallLogMbdbBuildTask and the device's restore task.
 * After a failure the backup is restored and CallLog.SyncState becomes Failed.
 */
namespace ZALRELIN.Device.IOS.Calllog
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using ZALRELIN.Configuration;
    using ZALRELIN.Common;
    using ZALRELIN.Device.Base;
    using ZALRELIN.Device.IOS.Protocols;
    using ZALRELIN.Serialization;

    internal class SaveCallLogTask : AsyncTask
    {
        private const string UploadMediaMobileRoot = "/../";
        //for iOS 8
        private const string UPLOADCallLogDBPATH = "/../Library/CallHistoryDB/CallHistory.storedata";
        private const string UPLOADCallLogDBPATHSHM = "/../Library/CallHistoryDB/CallHistory.storedata-shm";
        private const string UPLOADCallLogDBPATHWAL = "/../Library/CallHistoryDB/CallHistory.storedata-wal";
        private const string UPLOADCallLogTempDBPATH = "/../Library/CallHistoryDB/CallHistoryTemp.storedata";
        private const string UPLOADCallLogTempDBSHMPATH = "/../Library/CallHistoryDB/CallHistoryTemp.storedata-shm";
        private const string UPLOADCallLogTempDBWALPATH = "/../Library/CallHistoryDB/CallHistoryTemp.storedata-wal";
        private const string UPLOADCallLogDBInfoPath = "/../Library/CallHistoryDB/com.apple.callhistory.databaseInfo.plist";

        //for iOS 5, 6, 7
        private const string UploadWirelessMediaMobileRoot = "/../../wireless/";
        private const string UPLOADCallHistoryDBPATH = "/../../wireless/Library/CallHistory/call_history.db";
        private const string UPLOADCallHistoryDBSHMPATH = "/../../wireless/Library/CallHistory/call_history.db-shm";
        private const string UPLOADCallHistoryDBWALPATH = "/../../wireless/Library/CallHistory/call_history.db-wal";

        private CallManager owner;
        private ICollection<SyncCallLogAsyncTask> tasks;

        /// <summary>
        /// The task collection is kept as given and only enumerated later in UpdateDB.
        /// </summary>
        public SaveCallLogTask(CallManager owner, ICollection<SyncCallLogAsyncTask> tasks,
            SyncCompletedHandler completed, object userState):
            base(completed, userState)
		{
            this.owner = owner;
            this.tasks = tasks;
		}

        #region AsyncTask Override

		protected override bool OnWork(object workUserState)
		{
            AMDevice baseDevice = owner.Device.BaseDevice;
            // The && means base.OnWork runs only after the update and upload succeeded.
            return UpdateAndUpload(baseDevice) && base.OnWork(workUserState);
		}

        #endregion

        private bool UpdateAndUpload(AMDevice baseDevice)
        {
            bool result = false;
            // The copy the load read (CallLogDBLoadTask.CalllogDBPath): CallHistory.storedata from
            // iOS 8, call_history.db before, in the device's backup folder.
            string dbPath = new CallLogDBLoadTask(owner, SyncLoadKind.Normal, null, null).CalllogDBPath;

            // The file is copied aside before any edit, so a failed update or upload can put the
            // original back.
            using (FileBackupHelper fbHelper = new FileBackupHelper(dbPath))
            {
                // When no backup could be made, the finally below neither restores nor deletes
                // anything, and SyncState stays unchanged.
                bool backuped = fbHelper.Backup();
                try
                {
                    result = UpdateDB(baseDevice, dbPath);
                }
                finally
                {
                    // This also runs when UpdateDB throws, with result still false, so the
                    // original file is restored first.
                    if (backuped)
                    {
                        if (result)
                            fbHelper.Delete();
                        else
                        {
                            owner.CallLog.SyncState = SyncState.Failed;
                            fbHelper.Restore();
                        }
                    }
                }
            }
    
            return result;
        }

        private bool UpdateDB(AMDevice baseDevice, string dbPath)
        {
            bool result = true;

            // GetDB chooses the database implementation from the device's OS version and the file
            // path.
            using (ICallLogDB calldb = CallLogDB.GetDB(baseDevice.Info.ProductVersion, dbPath, true))
            {
                if (calldb.Exists)
                {
                    // One step per task plus one for the upload; with 2 tasks StepCount is 3.
                    StepCount = tasks.Count + 1;
                    foreach (SyncCallLogAsyncTask t in tasks)
                    {
                        // Cancelling stops the remaining tasks, but what was already prepared is
                        // still committed.
                        if (IsCancelled)
                            break;

                        result =result | t.Prepare(calldb);
                        IncStep();
                    }
                }
                else
                {
                    result = false;
                }

                // Commit runs on both branches, including after a cancelled loop.
                calldb.Commit();

                // Unlike the blocked-list save, the upload starts inside the using block, so for
                // most versions the database object is disposed only after the upload returns.
                if (result)
                {
                    // Only for a major version below 5 is the database disposed before the upload
                    // begins.
                    if (baseDevice.Info.ProductVersion.Major < 5)
                    {
                        calldb.Dispose();
                    }

                    result = UploadFilesByBackup(baseDevice, dbPath);
                    IncStep();
                }
            }

            return result;
        }


        private bool UploadFilesByAtc(AMDevice baseDevice, string dbPath)
        {
            bool result = false;

            List<TransactionTask> uploadtasks = new List<TransactionTask>();

            string dbShmPath = dbPath + "-shm";
            string dbWalPath = dbPath + "-wal";
            if (baseDevice.Info.ProductVersion.Major >= 8)
            {
                uploadtasks.Add(
                    new LibraryUploadTask(dbPath, UPLOADCallLogDBPATH, null, null));
                uploadtasks.Add(
                    new LibraryUploadTask(dbShmPath, UPLOADCallLogDBPATHSHM, null, null));
                uploadtasks.Add(
                    new LibraryUploadTask(dbWalPath, UPLOADCallLogDBPATHWAL, null, null));
                uploadtasks.Add(
                    new LibraryUploadTask(dbPath, UPLOADCallLogTempDBPATH, null, null));
                uploadtasks.Add(
                    new LibraryUploadTask(dbShmPath, UPLOADCallLogTempDBSHMPATH, null, null));
                uploadtasks.Add(
                    new LibraryUploadTask(dbWalPath, UPLOADCallLogTempDBWALPATH, null, null));

                //Add databaseinfo plist
                try
                {
                    string dbInfoPath = Path.Combine(Path.GetDirectoryName(dbPath), "com.apple.callhistory.databaseInfo.plist");
                    var plist = new ZALRELIN.Serialization.NSPropertyList();
                    var dictDb = plist.ContentDict;
                    dictDb["DatabaseVersionTemp"] = 7;
                    dictDb["DatabaseVersionPerm"] = 7;
                    plist.Save(dbInfoPath, NSPropertyListFormat.Xml);
                    uploadtasks.Add(
                        new LibraryUploadTask(dbInfoPath, UPLOADCallLogDBInfoPath, null, null));
                }
                catch (Exception ex)
                {
                    ZALRELIN.Common.Loger.Write("Update callhistory DatabaseInfo Error: ", ex);
                }
            }
            else
            {
                uploadtasks.Add(
                    new LibraryUploadTask(dbPath, UPLOADCallHistoryDBPATH, null, null));
                uploadtasks.Add(
                    new LibraryUploadTask(dbShmPath, UPLOADCallHistoryDBSHMPATH, null, null));
                uploadtasks.Add(
                    new LibraryUploadTask(dbWalPath, UPLOADCallHistoryDBWALPATH, null, null));
            }


            if (!IsCancelled)
            {
                LibrarySyncTask syncTask = new LibrarySyncTask(
                baseDevice, uploadtasks,  null, null);

                syncTask.Start();
                result = WaitTaskDone(syncTask);
                if(result)
                {
                    owner.Device.RestoreManager.WaitReboot(this,true);
                }
            }

            IncStep();

            return result;
        }

        /// <summary>
        /// Builds restore records in the restore folder from the device's backup folder, then
        /// restores them unless the device is already in restore mode.
        /// </summary>
        private bool UploadFilesByBackup(AMDevice baseDevice, String smsDBPath)
        {
            bool result = true;

            result = false;
            var d = owner.Device;
            // The backup folder under the device's UDID is the source handed to the build task;
            // the restore folder under the same UDID receives the records.
            var udidPath = PathUtils.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder, baseDevice.UDID);
            IMutableDirectoryInfo device = new MutableDirectoryInfo(PathUtils.Combine(
                BaseConfig.Instance.WorkingDirectory.DefaultIOSRestoreFolder, baseDevice.UDID));
            IMutableDirectoryInfo local = new MutableDirectoryInfo(udidPath);

            // The backup folder is the source (the edited database sits at its hashed path), the
            // restore folder the storage, as for the blocked list.
            var task = new CallLogMbdbBuildTask(d, local, device, null, null);
            if (ExecuteTask(task))
            {
                // A device already in restore mode only needs the records built; no separate
                // restore task is started here.
                if (d.IsRestoreMode)
                {
                    result = true;
                }
                else
                {
                    result = ExecuteTask(d.RestoreManager.GetRestoreTask(device, local, null, null));
                }
            }

            return result;
        }
    }
}
