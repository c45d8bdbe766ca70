/*
 * Applies a batch of voicemail changes to the device by editing a local backup copy of the
 * voicemail database and restoring it. OnWork calls UpdateAndUpload, which snapshots the database
 * file and runs each SyncVoicemailAsyncTask's Prepare against it. It then commits, builds restore
 * data with VoicemailMbdbBuildTask and runs the device's restore task. On failure the snapshot is
 * put back and the voicemail list is marked Failed; on success the snapshot is deleted.
 */
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.VoiceMail
{
    class SaveVoicemailItemTask : AsyncTask
    {
        /// <summary>
        /// These paths are used only by UploadFilesByAtc, and each is prefixed with "/../" on the
        /// device side.
        /// </summary>
        const string UploadMediaMobileRoot = "/../";
        const string UPLOADVoicemailDBPATH = UploadMediaMobileRoot + "Library/Voicemail/voicemail.db";
        const string UPLOADVoicemailDBPATHSHM = UploadMediaMobileRoot + "Library/Voicemail/voicemail.db-shm";
        const string UPLOADVoicemailDBPATHWAL = UploadMediaMobileRoot + "Library/Voicemail/voicemail.db-wal";
        VoicemailManager owner;
        ICollection<SyncVoicemailAsyncTask> tasks;


        public SaveVoicemailItemTask(VoicemailManager owner, ICollection<SyncVoicemailAsyncTask> tasks, 
            SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.owner = owner;
            this.tasks = tasks;
        }

        bool UpdateAndUpload(AMDevice baseDevice)
        {
            bool result = false;

            string backuppath = PathUtils.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder,
                        owner.Device.BaseDevice.UDID,
                        owner.Device.BaseDevice.GetBackupFilePath("992df473bbb9e132f4b3b6e4d33f72171e97bc7a"));

            // FileBackupHelper keeps a copy of the database file so a failed edit can be rolled
            // back. Restore or Delete runs only if Backup succeeded, so without a snapshot a
            // failure leaves the file as edited.
            using (var backup = new FileBackupHelper(backuppath))
            {
                bool backuped = backup.Backup();
                try
                {
                  result = UpdateDB(baseDevice, backuppath);
                }
                finally
                {
                    if (backuped)
                    {
                        if (result)
                        {
                            //成功,删除备份
                            backup.Delete();
                        }
                        else
                        {
                            owner.Voicemails.SyncState = SyncState.Failed;
                            //失败,还原
                            backup.Restore();
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Opens the database and lets each queued task apply its change, collecting the Voicemail
        /// items from tasks whose Prepare succeeded; those become the files handed to the restore
        /// build. StepCount is one per task plus one, so 4 tasks give 5 steps. Cancelling stops the
        /// loop, but Commit still runs on whatever was applied. A missing database makes the call
        /// fail before any upload.
        /// </summary>
        bool UpdateDB(AMDevice baseDevice, string dbPath)
        {
            bool success = true;
            List<Voicemail> voicemails = new List<Voicemail>();

            using (VoicemailDB db = new VoicemailDB(dbPath, baseDevice.Info.ProductVersion, true))
            {
                if (db.Exists)
                {
                    StepCount = tasks.Count + 1;
                    foreach (SyncVoicemailAsyncTask task in tasks)
                    {
                        if (IsCancelled)
                            break;
                        if (task.Prepare(db))
                        {
                            Voicemail vmItem = task.DataItem as Voicemail;
                            if (null != vmItem)
                            {
                                voicemails.Add(vmItem);
                            }

                            success = true;
                        }
                        IncStep();
                    }
                }
                else
                {
                    success = false;
                }
                db.Commit();
            }

            if (success)
            {
                success = UploadFilesByBackup(baseDevice, dbPath, voicemails);
            }

            return success;
        }

        /// <summary>
        /// 已atc方式上传，导致重启
        /// </summary>
        /// <param name="dbPath"></param>
        /// <returns></returns>
        bool UploadFilesByAtc(AMDevice baseDevice, string dbPath)
        {
            // Uploads the database with its -shm and -wal files in one LibrarySyncTask and, once
            // that finishes, waits on RestoreManager for the reboot; IncStep runs whether or not
            // the upload happened.
            bool done = false;
            List<TransactionTask> tasks = new List<TransactionTask>();

            string shmPath = dbPath + "-shm";
            string walPath = dbPath + "-wal";

            tasks.Add(new LibraryUploadTask(dbPath, UPLOADVoicemailDBPATH, null, null));
            tasks.Add(new LibraryUploadTask(shmPath, UPLOADVoicemailDBPATHSHM, null, null));
            tasks.Add(new LibraryUploadTask(walPath, UPLOADVoicemailDBPATHWAL, null, null));

            if (!IsCancelled)
            {
                LibrarySyncTask syncTask = new LibrarySyncTask(baseDevice, tasks, null, null);
                syncTask.Start();
                done = WaitTaskDone(syncTask);

                if (done)
                {
                    //上传数据库完成，设备会重启，等重启完成
                    owner.Device.RestoreManager.WaitReboot(this, true);
                }
            }

            IncStep();

            return done;
        }

        /// <summary>
        /// 通过备份方式上传
        /// </summary>
        /// <param name="smsDBPath"></param>
        /// <param name="files"></param>
        /// <returns></returns>
        bool UploadFilesByBackup(AMDevice baseDevice, string smsDBPath, IList<Voicemail> files)
        {
            bool success = true;

            success = false;

            // The edits reach the device through a restore. VoicemailMbdbBuildTask gets the
            // per-device backup folder as the attachment source and the per-device restore folder
            // as output, and the restore task is then run over both folders.
            IOSDevice device = owner.Device;
            string backupPath = PathUtils.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder,
                baseDevice.UDID);
            MutableDirectoryInfo rootDic = new MutableDirectoryInfo(PathUtils.Combine(
                BaseConfig.Instance.WorkingDirectory.DefaultIOSRestoreFolder, baseDevice.UDID));
            MutableDirectoryInfo attachemtsRootDic = new MutableDirectoryInfo(backupPath);
            VoicemailMbdbBuildTask task = new VoicemailMbdbBuildTask(device, attachemtsRootDic, rootDic, files, null, null);

            if (ExecuteTask(task))
            {
                // In restore mode only the build is needed, and the restore task is not started.
                if (device.IsRestoreMode)
                {
                    success = true;
                }
                else
                {
                    success = ExecuteTask(device.RestoreManager.GetRestoreTask(rootDic,
                        attachemtsRootDic, null, null));
                }
            }


            return success;
        }

        protected override bool OnWork(object workUserState)
        {
            AMDevice baseDevice = owner.Device.BaseDevice;

            // base.OnWork runs only after the update and upload succeed.
            return UpdateAndUpload(baseDevice) && base.OnWork(workUserState);
        }
    }
}
