/*
 * Loads the attachment rows of one SMS item from the local SMS database copy, and writes edited
 * threads, messages and attachments back to the device. LoadSMSAttachmentListTask first needs the
 * contact manager's load to succeed, then runs LoadSMSDBTask to get the database path and fills
 * its AttachmentList from the attachment records. For saving, each SyncSmsAsyncTask subclass
 * applies one change through Prepare on a shared ISMSDB. SaveSmsTask runs all of them in one
 * BeginUpdate/EndUpdate pass over a backed-up database file, then either pushes the database and
 * new attachment files through a LibrarySyncTask or rebuilds backup files and restores them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;using System.Diagnostics.CodeAnalysis;
using System.IO;using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.SMS
{
	/// <summary>SMS 组合包异步任务。</summary>
	internal sealed class LoadSMSAttachmentListTask : AsyncTask
	{
		#region 成员与构造

		/// <summary>
		/// The list being filled; its SmsItem supplies the device, the thread owner and the message
		/// whose attachments are read.
		/// </summary>
		AttachmentList owner;
        /// <summary>
        /// Passed unchanged to LoadSMSDBTask; the contact-manager call below always uses
        /// SyncLoadKind.Sync instead.
        /// </summary>
        SyncLoadKind loadKind;

		#region 构造函数
		/// <summary>创建LoadSMSAttachmentListTask对象。</summary>
		/// <param name="owner">所属对象。</param>
		/// <param name="completed">任务运行结束后调用的回调函数。</param>
		/// <param name="userState">用户对象。</param>
        public LoadSMSAttachmentListTask(AttachmentList owner, SyncLoadKind loadKind, SyncCompletedHandler completed, object userState)
			: base(completed, userState)
        {
			this.owner = owner;
			this.loadKind = loadKind;
            // Resets the owner to NoSync when the task is created, so a Success or Failed from an
            // earlier load is not reported while this one is pending.
            owner.SyncState = SyncState.NoSync;
        }
		#endregion

		#endregion

        #region OnWork
		
        /// <summary>重载工作函数。</summary>
        protected override bool OnWork(object workUserState)
        {
            bool success = false;
            // Two progress steps: one after the list is cleared and one after LoadSMSDBTask
            // succeeds.
            StepCount = 2;

            // Cleared before anything can fail, so a failed load leaves the owner empty with state
            // Failed rather than holding attachments from an earlier load.
            owner.ListClear();

            IOSDevice device = owner.SmsItem.Thread.Owner.Device;
            AMDevice baseDevice = device.BaseDevice;
			SmsItem smsItem = owner.SmsItem;

            IncStep();

	        // If the contact manager load returns false, neither the database task nor the read
	        // runs, and the state ends as Failed.
	        if (device.ContactManager.EnsureLoadNoBackupMode(this, SyncLoadKind.Sync, 0.9))
	        {
	            //2、load SMS附件表
             	LoadSMSDBTask task = new LoadSMSDBTask(smsItem.Thread.Owner, loadKind, true, null, null);
                if (ExecuteTask(task))
                {
                    IncStep();

                    string deviceSmsDBPath = task.SMSDBPath;
                    string deviceSmsRootPath = task.SMSRootPath;
                    // Passes needCheckCreateDB as false, unlike the two-argument GetSMSDB
                    // overload. The using block disposes the database once the rows are read.
                    using (ISMSDB smsDB = SMSUtils.GetSMSDB(baseDevice,deviceSmsDBPath,false))
                    {

                        // A missing database file leaves success false. An existing file with no
                        // attachment rows for this message still counts as success, with an empty
                        // list.
                        if (smsDB.Exists)
                        {
                            foreach (IOSAttachmentRecord record in smsDB.GetAttachments(smsItem, deviceSmsRootPath, true))
                            {
                                
                                Attachment attachment = new Attachment(smsItem, record);
                                owner.ListAdd(attachment);
                                attachment.AcceptChanges();
                            }
                            success = true;
                        }
                    }
                }
            }
			
            // success is set only after the attachment table has been read, so any earlier failure
            // ends as Failed.
            if (success)
                owner.SyncState = SyncState.Success;
            else
                owner.SyncState = SyncState.Failed;

            // The base OnWork runs only after a successful load; any failure returns false without
            // calling it.
            return success && base.OnWork(workUserState);
        }

		#endregion
	}

    /// <summary>同步短信异步任务基类。</summary>
    internal abstract class SyncSmsAsyncTask : SyncItemAsyncTask, ITransactionAsyncTask
    {
        /// <summary>准备任务事务。</summary>
        public abstract bool Prepare(ISMSDB smsdb);

        /// <summary>构造函数。</summary>
        /// <param name="dataItem">对应的机型数据项。</param>
        /// <param name="itemCompleted">任务运行结束后调用的回调函数。</param>
        /// <param name="userState">用户对象。</param>
        public SyncSmsAsyncTask(IDataItem dataItem, SyncItemCompletedHandler itemCompleted, object userState)
            : base(null, null, null, userState, itemCompleted, dataItem)
        { }

        /// <summary>是否为删除子类型任务。</summary>
        public bool WithCount
        {
            // True only when the base task's Action is Delete; every other action gives false.
            get { return Action == SyncItemAction.Delete; }
        }
    }

    /// <summary>线程表记录的异步修改任务。</summary>
    internal class SaveThreadTask : SyncSmsAsyncTask
    {
        #region 构造函数析构函数

        /// <summary>新建一个SaveThreadTask对象。</summary>
        /// <param name="thread">线程表记录对象。</param>
        /// <param name="itemCompleted">任务运行结束后调用的回调函数。</param>
        /// <param name="userState">用户对象。</param>
        public SaveThreadTask(SmsThread thread, SyncItemCompletedHandler itemCompleted, object userState)
            : base(thread, itemCompleted, userState)
        { }

        #endregion

        #region Methods

        /// <summary>准备任务事务。</summary>
        public override bool Prepare(ISMSDB smsdb)
        {
            // Counts as success only when UpdateThread reports one or more affected rows, so zero
            // rows marks this task failed.
            IsSuccess = smsdb.UpdateThread(DataItem) > 0;
            return IsSuccess;
        }

        #endregion

        /// <summary>数据项。</summary>
        public SmsThread DataItem
        {
            get { return (SmsThread)base.DataItem; }
        }
    }

    /// <summary>短信表记录的异步修改任务。</summary>
    internal class SaveSmsItemTask : SyncSmsAsyncTask
    {
        #region 构造函数析构函数

        /// <summary>新建一个SaveSmsItemTask对象。</summary>
        /// <param name="item">短信表记录对象。</param>
        /// <param name="itemCompleted">任务运行结束后调用的回调函数。</param>
        /// <param name="userState">用户对象。</param>
        public SaveSmsItemTask(SmsItem item, SyncItemCompletedHandler itemCompleted, object userState)
            : base(item, itemCompleted, userState)
        { }

        #endregion

        #region Methods

        /// <summary>准备任务事务。</summary>
        public override bool Prepare(ISMSDB smsdb)
        {
            // Same rule as threads: zero affected rows from UpdateMsg marks the task failed.
            IsSuccess = smsdb.UpdateMsg(DataItem) > 0;
            return IsSuccess;
        }

        #endregion

        /// <summary>数据项。</summary>
        public SmsItem DataItem
        {
            get { return (SmsItem)base.DataItem; }
        }
    }

    /// <summary>彩信附件表记录的异步修改/插入/删除任务。</summary>
    internal class SaveAttachmentTask : SyncSmsAsyncTask
    {
        #region 构造函数析构函数

        /// <summary>新建一个SaveAttachmentTask对象。</summary>
        /// <param name="item">彩信附件表记录对象。</param>
        /// <param name="itemCompleted">任务运行结束后调用的回调函数。</param>
        /// <param name="userState">用户对象。</param>
        public SaveAttachmentTask(Attachment item, SyncItemCompletedHandler itemCompleted, object userState)
            : base(item, itemCompleted, userState)
        { }

        #endregion

        #region Methods

        /// <summary>准备任务事务。</summary>
        public override bool Prepare(ISMSDB smsdb)
        {
            // Uses >= 0, so zero affected rows still counts as success for attachments, unlike
            // threads and messages.
            IsSuccess = smsdb.UpdateAttachment(DataItem) >= 0;
            return IsSuccess;
        }

        #endregion

        /// <summary>数据项。</summary>
        public Attachment DataItem
        {
            get { return (Attachment)base.DataItem; }
        }
    }

    /// <summary>清空所有短信的异步任务。</summary>
    internal class ClearAllSmsTask : SyncSmsAsyncTask
    {
        #region 构造函数析构函数

        /// <summary>新建一个ClearAllSmsTask对象。</summary>
        /// <param name="owner">短信管理器。</param>
        /// <param name="itemCompleted">任务运行结束后调用的回调函数。</param>
        /// <param name="userState">用户对象。</param>
        public ClearAllSmsTask(SMSManager owner, SyncItemCompletedHandler itemCompleted, object userState)
            : base(null,itemCompleted, userState)
        { }

        #endregion

        #region Methods
        /// <summary>准备任务事务。</summary>
        public override bool Prepare(ISMSDB smsdb)
        {
           
            // This task passes a null data item to the base, so UpdateDB's Attachment check finds
            // nothing for it. Any non-negative ClearAll result is success.
            IsSuccess = smsdb.ClearAll() >= 0;
            return IsSuccess;
        }

        #endregion     
    }

    /// <summary>保存短信列表的异步任务。</summary>
    internal class SaveSmsTask : AsyncTask
    {
        #region 成员与构造

        /// <summary>
        /// Supplies the device, the Threads collection whose SyncState is set on failure, the
        /// clearing flag and the attachment file list.
        /// </summary>
        SMSManager smsManager;
        /// <summary>
        /// Applied in enumeration order inside one database update; the count also sets the
        /// progress step total.
        /// </summary>
        ICollection<SyncSmsAsyncTask> tasks;

        /// <summary>创建SaveSmsTask对象。</summary>
        /// <param name="smsManager">短信管理器。</param>
        /// <param name="tasks">任务列表。</param>
        /// <param name="completed">任务运行结束后调用的回调函数。</param>
        /// <param name="userState">用户对象。</param>
        public SaveSmsTask(SMSManager smsManager, ICollection<SyncSmsAsyncTask> tasks,
            SyncCompletedHandler completed, Object userState)
            : base(completed, userState )
		{
            this.smsManager = smsManager;
            this.tasks = tasks;
		}

        #endregion

        #region 方法和属性

        /// <summary>
        /// Wraps UpdateDB with a file backup of the local database. On success the backup is
        /// deleted. On failure Threads is marked Failed and the backup is restored, and deleted
        /// only if the restore succeeds. If the backup itself failed, neither step runs and
        /// Threads' state is not set here.
        /// </summary>
        private bool UpdateAndUpload(AMDevice baseDevice)
        {
            bool ret = false;
            string deviceSmsTempDir;
            string deviceSmsRootPath;
            string deviceSmsDBPath;

            // Only the database path is used; the temp-directory and root-path outputs are
            // discarded.
            SMSUtils.InitSmsPath(baseDevice, "UserDatabases",out deviceSmsTempDir, out deviceSmsRootPath, out deviceSmsDBPath);
            
            using (FileBackupHelper backuphelper = new FileBackupHelper(deviceSmsDBPath))
            {
                bool backup = backuphelper.Backup();

                try
                {
                    // The finally block runs even if UpdateDB throws; ret is still false then, so
                    // the restore branch is taken.
                    ret = UpdateDB(baseDevice, deviceSmsDBPath);
                }
                finally
                {
                    if (backup)
                    {
                        if (ret)
                        {
                            backuphelper.Delete();
                        }
                        else
                        {
                            smsManager.Threads.SyncState = SyncState.Failed;

                            if (backuphelper.Restore())
                                backuphelper.Delete();
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Applies every task to the database, gathers newly added attachment files, then chooses
        /// an upload path.
        /// </summary>
        private bool UpdateDB(AMDevice baseDevice, string smsDBPath)
        {
            bool ret = true;
            // Read before the database pass; the upload branch also requires iTunesSetupComplete.
            bool hasAtcBackDoor = baseDevice.Info.HasAtcBackDoor;
            List<Attachment> newAttachs;
            newAttachs = new List<Attachment>();
            using (ISMSDB smsdb = SMSUtils.GetSMSDB(baseDevice, smsDBPath))
            {
                if (smsdb.Exists)
                {
                    // BeginUpdate/EndUpdate bracket all Prepare calls, and the finally block
                    // closes the update even when a Prepare throws or a cancel breaks the loop.
                    smsdb.BeginUpdate();

                    try
                    {
                        // One step per task, plus the single IncStep at the end of
                        // UploadFilesByAtc.
                        StepCount = tasks.Count + 1;
                        foreach (SyncSmsAsyncTask task in tasks)
                        {
                            // On cancel the remaining tasks are not applied, but EndUpdate still
                            // runs for those already prepared.
                            if (IsCancelled)
                                break;

                            bool ok = task.Prepare(smsdb);
                            Attachment att = task.DataItem as Attachment;
                            // Only attachments added in this session that exist, have a known
                            // media type and were prepared successfully are collected. An edited
                            // attachment in another state updates its row but gets no file upload.
                            if (ok && att != null && att.ItemExists && att.MediaType != MediaType.Unknown && att.ItemState==DataItemState.Add)
                            {
                                newAttachs.Add(att);
                            }
                            ret |= ok;
                            IncStep();
                        }
                    }
                    finally
                    {
                        smsdb.EndUpdate();
                    }
                }
                else
                {
                    // Without a database file nothing is applied and no upload is attempted.
                    smsManager.Threads.SyncState = SyncState.Failed;
                    ret = false;
                }
            }

            if (ret)
            {
                // The library sync path gets the collected new attachments; the backup path
                // instead collects every live attachment itself.
                if (hasAtcBackDoor && baseDevice.Info.iTunesSetupComplete)
                {
                    ret = UploadFilesByAtc(baseDevice, smsDBPath, newAttachs);
                }
                else
                {
                    ret = UploadFilesByBackup(baseDevice, smsDBPath);
                }
            }

            return ret;
        }

        /// <summary>
        /// Queues a set of upload and clear subtasks in order: alert plist, database, shm, wal,
        /// then attachment files. Runs them all as one LibrarySyncTask and, if it succeeds, waits
        /// for the device to reboot.
        /// </summary>
        private bool UploadFilesByAtc(AMDevice baseDevice, string smsDBPath, List<Attachment> newAttachs)
        {
            bool ret = false;

            List<TransactionTask> uploadAndDeleteTasks;
            // The shm and wal names follow SQLite's shared-memory and write-ahead-log sidecar
            // naming next to the database file.
            string shmPath = smsDBPath + "-shm";
            string walPath = smsDBPath + "-wal";
            uploadAndDeleteTasks = new List<TransactionTask>();
            MemoryStream ms = new MemoryStream();
            ZALRELIN.Serialization.NSPropertyList plist= new NSPropertyList(GetAlertPList());
            // Serialises GetAlertPList as a binary plist, UTF-8 without byte order mark, into the
            // memory stream that is uploaded to the alert path.
            plist.Save(ms, NSPropertyListFormat.Binary, new System.Text.UTF8Encoding(false), true, false);
            uploadAndDeleteTasks.Add(new LibraryUploadTask(ms, true, SMSUtils.UPLOADSMSALERTPATH, null, null));
            uploadAndDeleteTasks.Add(new LibraryUploadTask(smsDBPath, SMSUtils.UPLOADSMSDBPATH, null, null));

            // If a sidecar file is missing locally, an empty stream is queued for its device path
            // instead, so the shm and wal uploads are queued in every case.
            if (File.Exists(shmPath))
            {
                uploadAndDeleteTasks.Add(new LibraryUploadTask(shmPath, SMSUtils.UPLOADSMSDBSHMPATH, null, null));
            }
            else
            {
                uploadAndDeleteTasks.Add(new LibraryUploadTask(new MemoryStream(), true, SMSUtils.UPLOADSMSDBSHMPATH, null, null));
            }

            if (File.Exists(walPath))
            {
                uploadAndDeleteTasks.Add(new LibraryUploadTask(walPath, SMSUtils.UPLOADSMSDBWALPATH, null, null));
            }
            else
            {
                uploadAndDeleteTasks.Add(new LibraryUploadTask(new MemoryStream(), true, SMSUtils.UPLOADSMSDBWALPATH, null, null));
            }

            // While clearing, the manager's recorded attachment paths get clear tasks and
            // newAttachs is ignored. Otherwise only new attachment files are uploaded.
            if (smsManager.IsClearing)
            {
                IList<string> attachmentFiles = smsManager.attachmentFiles;
                if (attachmentFiles != null)
                {
                    foreach (string path in attachmentFiles)
                    {
                        if (IsCancelled)
                            break;

                        if (!string.IsNullOrEmpty(path))
                        {
                            // Device paths under /var/mobile/ are rewritten to the upload root;
                            // other paths pass through unchanged.
                            string uploadAttachmentsMediaPath = SMSUtils.RootPathToMobilePath(path);
                            uploadAndDeleteTasks.Add(new LibraryFileClearTask(uploadAttachmentsMediaPath, null, null));
                        }
                    }
                }

            }
            else
            {
                foreach (Attachment attachment in newAttachs)
                {
                    if (attachment.MediaType != MediaType.Unknown)
                    {
                        string localMediaPath = attachment.LocalPath;
                        // Attachments with no local file are skipped, so their rows are written
                        // but no file is uploaded.
                        if (!string.IsNullOrEmpty(localMediaPath))
                        {
                            string uploadAttachmentsMediaPath = SMSUtils.RootPathToMobilePath(attachment.Path);
                            uploadAndDeleteTasks.Add(new LibraryUploadTask(localMediaPath, uploadAttachmentsMediaPath, null, null));
                        }
                    }
                }
            }

            // If cancelled, no sync runs and ret stays false, but the final progress step is still
            // counted.
            if (!IsCancelled)
            {

                LibrarySyncTask task = new LibrarySyncTask(baseDevice, uploadAndDeleteTasks, null, null);
                ret = WaitTaskDone(task);
                Loger.Trace(string.Format("AirTraffic upload {0} sms files {1}", uploadAndDeleteTasks.Count, task.CompletedStatus));
                if (ret)
                {
                    // Waits for a device reboot only after the sync reports success.
                    smsManager.Device.RestoreManager.WaitReboot(this,true);
                }
            }
            IncStep();

            return ret;
        }
        /// <summary>
        /// Walks threads, messages and attachments, skipping any level whose state is Delete or
        /// DeleteNew. An unchanged attachment under a deleted message is therefore left out as
        /// well.
        /// </summary>
        private List<Attachment> GetAllAttachmentList()
        {
            List<Attachment> attachments = new List<Attachment>();
            foreach (SmsThread thread in smsManager.Threads)
            {
                if (thread.ItemState != DataItemState.Delete && thread.ItemState != DataItemState.DeleteNew)
                {
                    foreach (SmsItem item in thread.Items)
                    {
                        if (item.ItemState != DataItemState.Delete && item.ItemState != DataItemState.DeleteNew)
                        {
                            foreach (Attachment attachment in item.Attachments)
                            {
                                if (attachment.ItemState != DataItemState.Delete && attachment.ItemState!=DataItemState.DeleteNew)
                                {
                                    attachments.Add(attachment); 
                                }
                            }
                        }
                    }
                }
            }
            return attachments;
        }
        /// <summary>
        /// Builds backup files from the per-UDID backup folder into the per-UDID restore folder,
        /// covering every live attachment. In restore mode a successful build alone counts as
        /// success; otherwise a restore task is run with the output folder as both of its folder
        /// arguments.
        /// </summary>
        private bool UploadFilesByBackup(AMDevice baseDevice, string smsDBPath)
        {
            bool ret = true;
            ret = false;
            IOSDevice device = smsManager.Device;
            string backupPath = PathUtils.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder, baseDevice.UDID);
            List<Attachment> attachments = GetAllAttachmentList();
            MutableDirectoryInfo outputFolder = new MutableDirectoryInfo(PathUtils.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSRestoreFolder, baseDevice.UDID));
            MutableDirectoryInfo smsMdbFolder = new MutableDirectoryInfo(backupPath);
            SMSMbdbBuildTask build = new SMSMbdbBuildTask(device, smsMdbFolder, outputFolder, attachments, null, null);
            bool buildResult = ExecuteTask(build);
            Loger.Trace(string.Format("Build {0} sms mdb files {1}", build.FilesCount, build.CompletedStatus));
            if (buildResult)
            {
                if (device.IsRestoreMode)
                {
                    ret = true;
                }
                else
                {
                    ret = ExecuteTask(device.RestoreManager.GetRestoreTask(outputFolder, outputFolder, null, null));
                }
            }
			return ret;
        }

        /// <summary>重载工作函数。</summary>
        protected override bool OnWork(object workUserState)
        {
            // The base OnWork runs only when the database update and upload both succeed.
            AMDevice baseDevice = smsManager.Device.BaseDevice;
            return UpdateAndUpload(baseDevice) && base.OnWork(workUserState);


        }
        /// <summary>
        /// Builds an NSKeyedArchiver archive of one empty NSMutableArray. $objects[0] is the
        /// "$null" placeholder, [1] the array with empty NS.objects, and [2] its class description.
        /// References are dictionaries whose CF$UID value is an index into $objects.
        /// </summary>
        NSDictionary GetAlertPList()
        {
            NSDictionary archiver = new NSDictionary(){{"$archiver","NSKeyedArchiver"}};

                NSArray objects = new NSArray();
                archiver.Add("$objects", objects);
                    NSDictionary a1 = new NSDictionary();
                    NSDictionary a2 = new NSDictionary();
                    NSDictionary a3 = new NSDictionary();
                    objects.Add("$null");
                    objects.Add(a1);
                        // a3 is filled in below with CF$UID 2, pointing this array at the class
                        // description in $objects[2].
                        a1.Add("$class", a3);
                        a1.Add("NS.objects", new NSArray());
                    objects.Add(a2);
                        NSArray classes = new NSArray();
                        a2.Add("$classes", classes);
                            classes.Add("NSMutableArray");
                            classes.Add("NSArray");
                            classes.Add("NSObject");
                        a2.Add("$classname", "NSMutableArray");
                            a3.Add("CF$UID", 2);

                NSDictionary top = new NSDictionary();
                archiver.Add("$top", top);
                NSDictionary root;
                // The root reference has CF$UID 1, the empty array in $objects[1].
                top.Add("root", root= new NSDictionary());
                    root.Add("CF$UID", 1);
                archiver.Add("$version", 100000);
            return archiver;
        }
        #endregion
    }
}
