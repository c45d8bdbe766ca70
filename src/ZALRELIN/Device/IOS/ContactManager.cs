/*
 * Coordinates the accounts, groups, contacts and labels of one iOS device around a single
 * Transaction. Group and contact loads and saves, along with ClearAll, are queued into that
 * transaction. When it commits, OnCommiting opens a sync service and contacts session, merges
 * every pending ContactSaveTask into one ContactSyncModifyTask, and then runs the other
 * MobileSyncTasks on the same service. Load runs one worker that, under the contact list's lock,
 * clears the lists, loads the single account, then loads through the sync service, the device
 * database, or both, depending on backup mode and the load way. The prepare and check methods
 * choose among a load, a clear, a check task and a no-op according to purpose and device support.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Contacts;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// 联系人管理
    /// </summary>
    internal class ContactManager :
        IContactManager,
        IMobileResManager,
        IMobilePrepareLoadSync,
        IMobilePrepareSaveSync,
        IMobileResLoadWay,
        IMobileResDBSize,
        IMobileReadSync
    {
        private IOSDevice device;

        private ContactList contacts;
        /// <summary>
        /// 联系人分组集
        /// </summary>
        private ContactGroupList groups;
        private ContactAccountList accounts;
        private ContactPropertyLabelList labels;

        internal SyncState syncState;
        /// <summary>
        /// Shared by all child lists: their AddTaskDelayCommit calls end up here.
        /// </summary>
        private Transaction transaction;

        /// <summary>
        /// DB存储大小(信息+附件)
        /// </summary>
        private long dbSize;

        /// <summary>
        /// 初始化ContactManager
        /// </summary>
        public ContactManager(IOSDevice device)
        {
            this.device = device;
            // The device is assigned before the lists are built because ContactGroupList reads
            // owner.Device in its constructor.
            this.accounts = new ContactAccountList(device);
            this.groups = new ContactGroupList(this);
            this.contacts = new ContactList(this, device);
            this.labels = new ContactPropertyLabelList();
            this.transaction = new Transaction();
            // Every commit passes through OnCommiting, which does the actual device work.
            this.transaction.Commiting += new AsyncTaskWorkCallback(OnCommiting);
        }

        #region IDisposable Members

        /// <summary>
        /// 清理资源
        /// </summary>
        ~ContactManager()
        {
            // The finalizer passes false, so only an explicit Dispose rolls the transaction back.
            this.Dispose(false);
        }

        /// <summary>
        /// 释放所有资源
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.transaction.Rollback();
            }
        }

        #endregion

        /// <summary>
        /// Labels are not marked, since only the manager, accounts, contacts and groups keep a sync
        /// state.
        /// </summary>
        public void MarkDirted()
        {
            this.syncState = SyncState.Unknown;
            this.accounts.MarkDirted();
            this.contacts.MarkDirted();
            this.groups.MarkDirted();
        }

        #region 事务

        /// <summary>
        /// 是否在一个事务中
        /// </summary>
        public bool InTransaction
        {
            get { return this.transaction.InTransaction; }
        }

        /// <summary>
        /// 获取批量提交个数
        /// </summary>
        /// <value>批量提交个数</value>
        [CLSCompliant(false)]
        public int BatchCount
        {
            // The batch size used by AddTaskDelayCommit.
            get { return 50; }
        }

        /// <summary>
        /// 开始事务
        /// </summary>
        [CLSCompliant(false)]
        public bool BeginTransaction()
        {
            this.transaction.Begin();
            // Always reports true; nothing from Begin is checked.
            return true;
        }

        /// <summary>
        /// 回滚当前开始的事务
        /// </summary>
        [CLSCompliant(false)]
        public void Rollback()
        {
            this.transaction.Rollback();
        }

        /// <summary>
        /// 提交事务
        /// </summary>
        [CLSCompliant(false)]
        public IAsyncTask Commit()
        {
            return this.Commit(-1, null, null);
        }

        /// <summary>
        /// 提交事务
        /// </summary>
        [CLSCompliant(false)]
        public IAsyncTask Commit(int batchCount, SyncCompletedHandler callback, object userState)
        {
            return this.transaction.Commit(batchCount, callback, userState);
        }

        [CLSCompliant(false)]
        internal void AddTask(AsyncTask task)
        {
            this.transaction.AddTask(task);
        }

        internal void AddTaskDelayCommit(AsyncTask task)
        {
            // Unlike AddTask, this queues with the batch size of 50.
            this.transaction.AddTaskBatch(task, BatchCount);
        }

        public IAsyncTask WaitCommit(SyncCompletedHandler callback, object userState)
        {
            return this.transaction.WaitCommit(callback, userState);
        }

        /// <summary>
        /// 发生在即将提交之前
        /// </summary>
        private bool OnCommiting(AsyncTask task, object userState)
        {
            // With no committing tasks it succeeds without opening a sync session. Otherwise the
            // result of DoCommit decides.
            return this.transaction.CommitingTaskCount <= 0 || this.DoCommit(task, null);
        }

        private bool DoCommit(AsyncTask task, object userState)
        {
            bool result = true;
            // 获取联系人同步任务
            ICollection<ContactSaveTask> syncContactTasks = this.transaction.GetCommitingTasks<ContactSaveTask>();
            // 获取其他同步任务
            ICollection<MobileSyncTask> syncTasks = this.transaction.GetCommitingTasks<MobileSyncTask>();

            // 开始Contact Session
            using (MobileSyncService service = new MobileSyncService(this.device.BaseDevice))
            {
                // If the service cannot start, no queued task runs and the commit fails.
                if (service.Start())
                {
                    using (MobileSyncSession session = service.NewContactsSession)
                    {
                        // A session that did not start also fails the commit, again without
                        // running any task.
                        if (session.Started)
                        {

                            if (syncContactTasks.Count > 0)
                            {
								// All pending contact saves become one modify task, which runs
								// first with weight 1.0.
								ContactSyncModifyTask syncTask = this.GetMergeContactModifyTask(syncContactTasks);
                                syncTask.SyncService = service;

                                // Assigned rather than combined, because this is the first step
                                // that sets the result.
                                result = task.ExecuteTask(syncTask, 1.0);
                            }

                            foreach (MobileSyncTask syncTask in syncTasks)
                            {
                                syncTask.SyncService = service;
                                // The right side of &= is always evaluated, so every remaining
                                // task runs even after a failure. For example, a successful merge
                                // followed by one failing and one passing sync task still runs all
                                // three and returns false.
                                result &= task.ExecuteTask(syncTask);
                            }
                        }
                        else
                        {
                            result = false;
                        }
                    }
                }
                else
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// 创建一个合并提交联系人的任务
        /// </summary>
        private ContactSyncModifyTask GetMergeContactModifyTask(ICollection<ContactSaveTask> contactTasks)
        {
            // Created without a callback or user state; it reports only through the parent commit
            // task.
            ContactSyncModifyTask task = new ContactSyncModifyTask(this, null, null);
            task.AddTasks(contactTasks);
            return task;
        }

        #endregion

        #region 加载、保存

        /// <summary>
        /// 确保当前数据为加载状态
        /// </summary>
        [CLSCompliant(false)]
        public bool EnsureLoad(IAsyncTaskExecution parentTask, SyncLoadKind loadKind, double weight)
        {
            IAsyncTask task = IMobileReadSyncHelper.Load(this, loadKind, null, null);
            // Progress from the load is weighted into the parent task.
            return parentTask.ExecuteTask(task, weight);
        }

        /// <summary>
        /// 备份模式时不加载
        /// </summary>
        [CLSCompliant(false)]
        public bool EnsureLoadNoBackupMode(IAsyncTaskExecution parentTask, SyncLoadKind loadKind, double weight)
        {
            // In backup mode this returns true without loading anything.
            return this.device.IsBackupMode ||
                this.EnsureLoad(parentTask, loadKind, weight);
        }

        /// <summary>
        /// 加载
        /// </summary>
        /// <param name="completed">加载完成后将调用的方法</param>
        /// <param name="userState">传递给调用方法的用户自定义参数</param>
        [CLSCompliant(false)]
        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            // Marked Syncing before the task starts, so PrepareSave sees the load as in progress
            // rather than Synced.
            this.syncState = SyncState.Syncing;
            AsyncTask task = this.GetLoadTask(
                SyncLoadKind.Both, MobileResLoadWay.Unknown, false, completed, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// 加载
        /// </summary>
        /// <param name="completed">加载完成后将调用的方法</param>
        /// <param name="userState">传递给调用方法的用户自定义参数</param>
        [CLSCompliant(false)]
        public IAsyncTask Load(MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState)
        {
            this.syncState = SyncState.Syncing;
            AsyncTask task = this.GetLoadTask(
                SyncLoadKind.Both, loadWay, false, completed, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// 获取加载联系人信息和通讯录分组信息
        /// </summary>
        public AsyncTask GetLoadTask(SyncLoadKind loadKind, MobileResLoadWay loadWay, bool loadsmsAttachments,
            SyncCompletedHandler completed, object userState)
        {
            return AsyncTask.NewTask(
                "LoadAllContact", this.OnLoadWorker, loadKind, loadWay, loadsmsAttachments,
                completed, userState);
        }

        private bool OnLoadWorker(AsyncTask task, SyncLoadKind loadKind, MobileResLoadWay loadWay, bool loadsmsAttachments)
        {
            this.syncState = SyncState.Syncing;

            // Holding the contacts' SyncRoot makes FindByNumber wait until the lists have been
            // rebuilt.
            lock (this.contacts.SyncRoot)
            {
                this.accounts.Clear();
                this.groups.ListClear();
                // Accounts are cleared with Clear but groups and contacts with ListClear, both
                // before any reload step.
                this.contacts.ListClear();

                bool syncSucess = false;
                // The account load takes 5% of the progress, and its result is not part of the
                // return value.
                task.ExecuteTask(this.accounts.GetLoadTask(null, null), string.Empty, TaskStep.BeginExecute, 0.05);

                //判断是否支持同步加载，支持 同步保存，不支持 备份保存
                bool bIsFileRelay = true;

                // 加载联系人信息
                if (!this.device.BackupManager.InBackupMode &&
                    MobileResLoadWayHelper.IsUnknownOrInclude(loadWay, MobileResLoadWay.Load))
                {
                    // The sync-service load runs only outside backup mode and when the load way is
                    // unknown or includes Load. Running it switches the database step below to
                    // merging.
                    MobileSyncTask syncTask = this.contacts.GetLoadTask(null, null);
                    syncSucess = task.ExecuteTask(syncTask, 0.05);
                    bIsFileRelay = false;
                }

                // After a sync-service load the database rows are merged into what it loaded
                // (ADDED_ONLY: same keys are replaced, the other stores added); alone they are
                // all taken.
                SelectDataKind storeKind = bIsFileRelay ? SelectDataKind.None : SelectDataKind.ADDED_ONLY;
                bool loadResultSucess = false;
                // 加载DB信息
                if (this.device.BackupManager.InBackupMode ||
                    (loadWay & (MobileResLoadWay.Load | MobileResLoadWay.QuickSave | MobileResLoadWay.QuickRestore | MobileResLoadWay.Backup)) != MobileResLoadWay.Load)
                {
                    // Runs in backup mode, or when the load way masked to Load, QuickSave,
                    // QuickRestore and Backup is anything but exactly Load. Load alone skips it,
                    // while Load|Backup runs it. It gets all the progress weight still left.
                    LoadContactDBTask loadDBTask = new LoadContactDBTask(
                        this, loadKind, loadWay, loadsmsAttachments, storeKind, bIsFileRelay);
                    loadResultSucess = task.ExecuteTask(loadDBTask, task.RemainWeight);
                }

                // 返回加载结果
                if (syncSucess || loadResultSucess)
                {
                    // Either source succeeding counts as success. Only the contact version is
                    // bumped here; the accounts bumped their own.
                    this.syncState = SyncState.Synced;
                    this.contacts.IncVersion();
                }
                else
                {
                    this.syncState = SyncState.Syncfailed;
                }
                return (syncSucess || loadResultSucess);
            }
        }

        #endregion

        [CLSCompliant(false)]
        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            // OnClear runs before the caller's callback. The clear is queued and happens only when
            // the transaction commits.
            AsyncTask task = new ClearAllSyncTask(this, OnClear + completed, userState);
            this.AddTaskDelayCommit(task);

            return task;
        }

        private void OnClear(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Succeeded)
            {
                // Accounts are left as they are on success; only contacts and groups are emptied
                // locally.
                this.contacts.ListClear();
                this.groups.ListClear();
                this.syncState = SyncState.Synced;
            }
            else
            {
                this.syncState = SyncState.Syncfailed;
            }
        }

        /// <summary>
        /// Returns null when no check is needed, so callers must handle a null task with no
        /// callback fired.
        /// </summary>
        [CLSCompliant(false)]
        public IAsyncTask CheckLoad(
            PurposeOfPrepareLoad purpose, SyncCompletedHandler completed, object userState)
        {
            // 同步不检测
            if (purpose != PurposeOfPrepareLoad.Sync &&
                !this.device.BaseDevice.Info.SupportFileRelay)
            {
                // Only purposes other than Sync, on devices without file relay, get a backup check
                // task, which starts at once.
                IOSBackupCheckLoadTask task = new IOSBackupCheckLoadTask(this.device, completed, userState);
                task.Start();
                return task;
            }
            return null;
        }

        [CLSCompliant(false)]
        public IAsyncTask PrepareSave(
            PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.BackupReference:
                    // Completes at once as success without touching the device.
                    return new DummyAsyncTask(true, completed, userState);

                case PurposeOfPrepareSave.Sync:
                    // A Sync when already Synced completes at once. Otherwise a full load starts
                    // immediately, and Syncing or Syncfailed both lead to a reload.
                    if (syncState == SyncState.Synced)
                    {
                        return new DummyAsyncTask(true, completed, userState);
                    }
                    return this.Load(
                        completed, userState);

                case PurposeOfPrepareSave.RestoreClearAll:
                    // The clear is queued, not started; it runs at the next commit.
                    return this.ClearAll(completed, userState);

                default:
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }

        [CLSCompliant(false)]
        public IAsyncTask CheckSave(
            PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            // The mirror of CheckLoad: only Sync, on devices without file relay, gets a check
            // task; otherwise it returns null.
            if (purpose == PurposeOfPrepareSave.Sync &&
                !this.device.BaseDevice.Info.SupportFileRelay)
            {
                IOSBackupCheckLoadTask task = new IOSBackupCheckLoadTask(this.device, completed, userState);
                task.Start();
                return task;
            }
            return null;
        }

        public IOSDevice Device
        {
            get { return this.device; }
        }

        #region IMobileResManager Members

        [CLSCompliant(false)]
        public SyncState SyncState
        {
            get { return this.syncState; }
        }

        /// <summary>
        /// 获取用于进行同步操作的版本
        /// </summary>
        [CLSCompliant(false)]
        public int SyncVersion
        {
            get
            {
                // Each load changes this sum, because the account worker always bumps its version
                // and a successful manager load also bumps the contacts'.
                return this.accounts.SyncVersion +
                    this.groups.SyncVersion +
                    this.contacts.SyncVersion;
            }
        }

        [CLSCompliant(false)]
        public MobileSyncSupports SyncSupports
        {
            get
            {
                return
                    MobileSyncSupports.Save |
                    MobileSyncSupports.Load;
            }
        }

        [CLSCompliant(false)]
        public ContactCapacitabilities Capacitabibities
        {
            get
            {
                return
                    ContactCapacitabilities.MultipleAccounts |
                    ContactCapacitabilities.Groups |
                    ContactCapacitabilities.InacuateAccount |
                    ContactCapacitabilities.CanSaveAsVCard;
            }
        }

        /// <summary>
        /// 分组账户列表，只读
        /// </summary>
        public ContactAccountList Accounts
        {
            get { return this.accounts; }
        }

        IContactAccountList IContactManager.Accounts
        {
            get { return this.accounts; }
        }

        /// <summary>
        /// 联系人分组，只读
        /// </summary>
        public ContactGroupList Groups
        {
            get { return this.groups; }
        }

        IContactGroupList IContactManager.Groups
        {
            get { return this.groups; }
        }

        /// <summary>
        /// 联系人，只读
        /// </summary>
        public ContactList Contacts
        {
            get { return this.contacts; }
        }

        IContactList IContactManager.Contacts
        {
            get { return this.contacts; }
        }

        /// <summary>
        /// 属性标签列表
        /// </summary>
        public ContactPropertyLabelList Labels
        {
            get { return this.labels; }
        }

        IContactPropertyLabelList IContactManager.Labels
        {
            get { return this.labels; }
        }

        #endregion

        #region IMobileResLoadWay 成员

        /// <summary>
        /// 支持的加载方式
        /// </summary>
        public MobileResLoadWays LoadWays
        {
            get
            {
                // Load and Backup are always offered. QuickSave and QuickRestore are added only
                // outside backup mode on devices that support file relay.
                MobileResLoadWays way = MobileResLoadWays.Load;
                if (!this.device.BackupManager.InBackupMode
                    //使用本地文件中转模式【增加了内存占用】，使用同步加载【减少了2倍内存支持联系人量】
                    && this.device.BaseDevice.Info.SupportFileRelay)
                {
                    way |= (MobileResLoadWays.QuickSave | MobileResLoadWays.QuickRestore);
                }
                way |= MobileResLoadWays.Backup;
                return way;
            }
        }

        #endregion

        #region IMobileResDBSize 成员


        [CLSCompliant(false)]
        public long DBSize
        {
            get { return this.dbSize; }
            // Internal, so only code in this assembly can set the reported size.
            internal set { this.dbSize = value; }
        }

        #endregion
    }
}
