/*
 * Keeps the WeChat data read from an iOS device (chat threads with their messages and attachments,
 * contacts and the account) and routes all write work through one Transaction owned by
 * WeChatManager. Lists and items reach that transaction through their owner chain (message list →
 * thread → manager), and save work is built as MultiAsyncTask trees that are queued with
 * AddTaskDelayCommit. When a commit starts with pending tasks, the manager marks the thread
 * statistics dirty, so MsgCount recounts instead of returning the cached count. CheckLoad and
 * CheckSave choose a backup or restore check task from the device's capability flags.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Threading;

using ZALRELIN.Common;
using ZALRELIN.Core;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;

using ZALRELIN.Device.IOS;
using ZALRELIN.Device.IOS.WeChat;
using ZALRELIN.Device.IOS.Contacts;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Root object for one device's WeChat data: it owns the thread list, the contact list, the
    /// current account and the transaction that every save task is queued on.
    /// </summary>
    internal class WeChatManager : IWeChatManager
    {
        private IOSDevice device;
        private WeChatThreadList threads;
        private WeChatContactItemList contacts;

        /// <summary>
        /// Shared by every list and item under this manager. They reach it only through AddTask and
        /// AddTaskDelayCommit, so all their pending work commits or rolls back together.
        /// </summary>
        private Transaction transaction;
        private WeChatAccount wechatAccount;
        private string accountdir;

        /// <summary>
        /// The thread and contact lists get a back reference to this manager, which they later use
        /// to queue save tasks and to read device capability flags.
        /// </summary>
        public WeChatManager(IOSDevice device)
        {
            this.device = device;
            this.threads = new WeChatThreadList(this);
            this.contacts = new WeChatContactItemList(this);
            this.wechatAccount = new WeChatAccount();

            this.transaction = new Transaction();
            // Hooking Commiting lets each commit with pending tasks refresh the thread statistics
            // through OnCommiting.
            this.transaction.Commiting += new AsyncTaskWorkCallback(this.OnCommiting);
        }

        /// <summary>
        /// Calls Dispose(false), which does nothing, so a finalized manager never rolls back its
        /// transaction.
        /// </summary>
        ~WeChatManager()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose call rolls back the pending transaction; the finalizer path
        /// touches no managed objects.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.transaction.Rollback();
            }
        }

        /// <summary>
        /// Flags both the thread list and its statistics item as dirty. MsgCount bypasses the
        /// cached StatItem count whenever that item reports IsDirtied.
        /// </summary>
        public void MarkDirted()
        {
            this.threads.MarkDirty();
            this.threads.MarkStatDirtied();
        }

        public WeChatThreadList Threads
        {
            get { return this.threads; }
        }

        /// <summary>
        /// Explicit interface implementation that returns the same list object as the public
        /// Threads property.
        /// </summary>
        IMsgThreadList IMsgResManager.Threads
        {
            get { return this.threads; }
        }

        public WeChatContactItemList Contacts
        {
            get { return this.contacts; }
        }

        IWeChatContactItemList IWeChatManager.Contacts
        {
            get { return this.contacts; }
        }

#region IMobileTransaction Members

        public bool InTransaction
        {
            get { return this.transaction.InTransaction; }
        }

        /// <summary>
        /// Fixed at -1, the same batch count that the shorter Commit overloads pass to the
        /// transaction.
        /// </summary>
        public int BatchCount
        {
            get { return -1; }
        }


        /// <summary>
        /// Always returns true, whether or not a transaction was already open.
        /// </summary>
        public bool BeginTransaction()
        {
            this.transaction.Begin();
            return true;
        }

        public void Rollback()
        {
            this.transaction.Rollback();
        }

        /// <summary>
        /// Same as Commit(-1, null, null): no batch limit, no completion callback.
        /// </summary>
        public IAsyncTask Commit()
        {
            return this.Commit(-1, null, null);
        }

        public IAsyncTask Commit(SyncCompletedHandler callback, object userState)
        {
            return this.transaction.Commit(-1, callback, userState);
        }

        public IAsyncTask Commit(int batchCount, SyncCompletedHandler callback, object userState)
        {
            return this.transaction.Commit(batchCount, callback, userState);
        }

        /// <summary>
        /// Queues work on the shared transaction. Lists and items use AddTaskDelayCommit below to
        /// queue their save trees.
        /// </summary>
        internal void AddTask(AsyncTask task)
        {
            this.transaction.AddTask(task);
        }

        internal void AddTaskDelayCommit(AsyncTask task)
        {
            this.transaction.AddTaskDelayCommit(task);
        }

        public IAsyncTask WaitCommit(SyncCompletedHandler callback, object userState)
        {
            return this.transaction.WaitCommit(callback, userState);
        }

        /// <summary>
        /// Runs when the transaction starts committing. If CommitingTaskCount is zero or less there
        /// is nothing to refresh, so it returns true at once. Otherwise it returns DoCommit's
        /// result, which is also true.
        /// </summary>
        private bool OnCommiting(AsyncTask task, object userState)
        {
            if (transaction.CommitingTaskCount <= 0)
                return true;

            return DoCommit(task, null);
        }

        /// <summary>
        /// Ignores its arguments and only marks the thread statistics dirty, so the next MsgCount
        /// recounts messages from the loaded threads.
        /// </summary>
        private bool DoCommit(AsyncTask task, object userState)
        {
            threads.MarkStatDirtied();
            return true;
        }
#endregion

#region IMobileReadWriteSync Members

        public IAsyncTask ClearAll(bool needLoad, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            return ClearAll(true, completed, userState);
        }

        private bool ClearWorker(AsyncTask task, object userState)
        {
            if (threads.SyncState == SyncState.Synchronized
                && threads.Count == 0 && MsgCount == 0)
            {
                return true;
            }

            BeginTransaction();

            threads.Clear();
            this.transaction.AddTask(new ClearAllWeChatTask(this, null, null));

            return task.WaitTaskDone(Commit(new SyncCompletedHandler(this.OnClearAll), null));
        }

        private void OnClearAll(object sender, SyncCompletedEventArgs e)
        {
            threads.MarkStatDirtied();

            if (e.Result == SyncResult.Succeeded)
            {// 清除成功 --> 已经无数据
                threads.AcceptChanges();
                ((DataItemListInternal)threads).IncVersion();

                // 至此清除后的所有数据都被认为与设备中数据一致！
                threads.SyncState = SyncState.Synchronized;
            }
            else
            {
                threads.SyncState = SyncState.Error;
            }
        }

        /// <summary>
        /// A backup check is needed only when the purpose is not FetchLayout and the device lacks
        /// SupportFileRelay. In that case an IOSBackupCheckLoadTask is started and returned. In
        /// every other case the result is null, so FetchLayout never yields a task.
        /// </summary>
        public IAsyncTask CheckLoad(PurposeOfPrepareLoad purpose, SyncCompletedHandler completed, object userState)
        {
            if (purpose != PurposeOfPrepareLoad.FetchLayout && !this.device.BaseDevice.Info.SupportFileRelay)
            {
                IOSBackupCheckLoadTask backupCheckTask = new IOSBackupCheckLoadTask
                (
                    this.device, completed, userState
                );
                backupCheckTask.Start();
                return backupCheckTask;
            }

            return null;
        }

        /// <summary>
        /// Serialize and SelfMove need the threads loaded first. An already Synchronized list gets
        /// an already-successful DummyAsyncTask, otherwise the thread list load task is returned.
        /// SyncToMobile goes to ClearAll with needLoad true, and any other purpose, Export for
        /// example, throws ArgumentOutOfRangeException.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.Serialize:
                case PurposeOfPrepareSave.SelfMove:
                    {
                        if (this.threads.SyncState == SyncState.Synchronized)
                        {
                            return new DummyAsyncTask(true, completed, userState);
                        }
                        return this.threads.Load(completed, userState);
                    }
                case PurposeOfPrepareSave.SyncToMobile:
                    {
                        return this.ClearAll(true, completed, userState);
                    }
                default:
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }

        /// <summary>
        /// Export always yields null. For other purposes, restoreExclusive is true when the device
        /// has no SupportFileRelay and the purpose is not SyncToMobile. Without HasAtcBackDoor a
        /// restore check task receives that flag. With HasAtcBackDoor, a backup check task runs
        /// only when restoreExclusive is true. Example: no file relay, back door present, purpose
        /// Serialize gives restoreExclusive true and so a started IOSBackupCheckLoadTask; the same
        /// device with SyncToMobile gets null.
        /// </summary>
        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            if (purpose != PurposeOfPrepareSave.Export)
            {
                bool restoreExclusive = !this.device.BaseDevice.Info.SupportFileRelay
                    && (purpose != PurposeOfPrepareSave.SyncToMobile);

                if (!this.device.BaseDevice.Info.HasAtcBackDoor)
                {
                    IOSRestoreCheckSaveTask checkTask = new IOSRestoreCheckSaveTask
                    (
                        this.device, restoreExclusive, completed, userState
                    );
                    checkTask.Start();
                    return checkTask;
                }

                if (restoreExclusive)
                {
                    IOSBackupCheckLoadTask backupCheckTask = new IOSBackupCheckLoadTask
                    (
                        this.device, completed, userState
                    );
                    backupCheckTask.Start();
                    return backupCheckTask;
                }
            }

            return null;
        }
        #endregion



        /// <summary>
        /// Replaces the account object instead of editing it, so any HeadImage set on the previous
        /// account is not carried over.
        /// </summary>
        public void SetWeChatAccount(string wechatid, string phonenumber, string name)
        {
            wechatAccount = new WeChatAccount(wechatid, phonenumber, name);
        }
        /// <summary>
        /// Returns the cached StatItem.Count while the statistics are clean. When they are dirty,
        /// it sums the message counts of all threads, but only if the thread list is Synchronized;
        /// an unsynchronized list yields 0. Example: dirty statistics and two loaded threads with 3
        /// and 5 messages give 8.
        /// </summary>
        public int MsgCount
        {
            get
            {
                if (!this.threads.StatItem.IsDirtied)
                {
                    return this.threads.StatItem.Count;
                }
                int msgcount = 0;
                if (this.threads.SyncState == SyncState.Synchronized)
                {
                    foreach (WeChatThread thread in this.threads)
                    {
                        msgcount += thread.Items.Count;
                    }
                }

                return msgcount;
            }
        }
        /// <summary>
        /// 手机设备
        /// </summary>
        public IOSDevice Device
        {
            get { return this.device; }
        }
        public MobileResLoadWays LoadWays
        {
            get { return MobileResLoadWays.WeChat; }
        }
        /// <summary>
        /// The setter copies Id, PhoneNumber and Name into a new WeChatAccount, so later changes to
        /// the passed object don't reach this manager. HeadImage is not copied, and a null value
        /// throws NullReferenceException.
        /// </summary>
        public IWeChatAccount Account
        {
            get { return this.wechatAccount; }
            set { wechatAccount = new WeChatAccount(value.Id, value.PhoneNumber, value.Name); }
        }
        /// <summary>
        /// 微信账号目录
        /// </summary>
        public string AccountDir
        {
            set { accountdir = value; }
            get { return accountdir; }
        }
    }

    /// <summary>
    /// Mutable holder for the account's id, phone number, name and head image. Every field stays
    /// null until it is set.
    /// </summary>
    internal class WeChatAccount : IWeChatAccount
    {
        private string wechatid = null;
        private string wechatnumber = null;
        private string wechatname = null;
        private string headimage = null;

        public WeChatAccount() { }

        public WeChatAccount(string id, string number, string name)
        {
            wechatid = id;
            wechatnumber = number;
            wechatname = name;
        }

        public string Id
        {
            set { wechatid = value; }
            get { return wechatid; }
        }
        public string PhoneNumber
        {
            set { wechatnumber = value; }
            get { return wechatnumber; }
        }
        public string Name
        {
            set { wechatname = value; }
            get { return wechatname; }
        }

        public string HeadImage
        {
            set { headimage = value; }
            get { return headimage; }
        }
    }


    /// <summary>
    /// The manager's list of chat threads. Its save task is a MultiAsyncTask of per-thread save
    /// tasks, queued on the manager's transaction.
    /// </summary>
    internal class WeChatThreadList : BaseMsgThreadList<WeChatThread, IWeChatThread>, IWeChatThreadList
    {
        private WeChatManager owner;
        /// <summary>
        /// Last id given out by Add. It starts at 0, so the first added thread gets 1.
        /// </summary>
        private int autoid;

        internal WeChatThreadList(WeChatManager owner)
        {
            this.owner = owner;
        }

        public override AsyncTask GetLoadTask(MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState)
        {
            return new LoadWeChatThreadListTask(this, loadWay, completed, userState);
        }

        /// <summary>
        /// Statistics are loaded only while the list is not Synchronized. A synchronized list gets
        /// an already-successful DummyAsyncTask.
        /// </summary>
        public override AsyncTask GetLoadStatTask(SyncCompletedHandler completed, object userState)
        {
            if (this.SyncState != SyncState.Synchronized)
            {
                return new LoadWeChatStatTask(this, false, completed, userState);
            }

            return new DummyAsyncTask(true, completed, userState);
        }

        /// <summary>
        /// The list is sorted by time before GetChanges is enumerated. Each changed thread then
        /// contributes its own save tree, and the combined task is queued on the owner's
        /// transaction before it is returned.
        /// </summary>
        public override AsyncTask GetSaveTask(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, object userState)
        {
            MultiAsyncTask result = new MultiAsyncTask(completed, userState);
            //只按时间升序排序，但时间相同时不能保证顺序
            ListSort(delegate(WeChatThread t1, WeChatThread t2) { return TimeComparer(t1, t2); });
            foreach (WeChatThread smsThread in GetChanges())
            {
                result.Add(smsThread.GetSaveTask(itemCallback, userState));
            }

            owner.AddTaskDelayCommit(result);
            return result;
        }

        IWeChatThread IWeChatThreadList.Find(string chatid)
        {
            return Find(chatid);
        }

        /// <summary>
        /// Linear scan that returns the first thread whose Id matches ignoring case (ordinal), or
        /// null when none does.
        /// </summary>
        public WeChatThread Find(string chatid)
        {
            foreach (WeChatThread thread in this)
            {
                if (string.Equals(thread.Id, chatid, StringComparison.OrdinalIgnoreCase))
                    return thread;
            }
            return null;
        }

        /// <summary>
        /// Each new thread takes the next autoid value (1, 2, 3, …) and lastTime as its Time before
        /// it is added to the list.
        /// </summary>
        public IMsgThread Add(string[] numbers, DateTime lastTime)
        {
            WeChatThread thread = new WeChatThread(this.owner);
            thread.autoid = this.autoid = this.autoid + 1;
            thread.Time = lastTime;
            ListAdd(thread);
            return thread;
        }

        public WeChatManager Owner
        {
            get { return this.owner; }
        }

        public override MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Synchronize | MobileSyncMethods.Serialize | MobileSyncMethods.SelfMove; }
        }

        /// <summary>
        /// Write support is reported only when the owning device advertises SupportAirTraffic;
        /// otherwise the list is read-only.
        /// </summary>
        public override MobileSyncSupports SyncSupports
        {
            get
            {
                if (this.owner != null && this.owner.Device.BaseDevice.Info.SupportAirTraffic)
                {
                    return MobileSyncSupports.Read | MobileSyncSupports.Write;
                }

                return MobileSyncSupports.Read;
            }
        }

        /// <summary>
        /// Resolves to the inherited Find(string[]) overload, because the local Find takes a single
        /// string.
        /// </summary>
        IMsgThread IMsgThreadList.Find(string[] numbers)
        {
            return this.Find(numbers);
        }
        
        bool IMobileList<IMsgThread>.Remove(IMsgThread item)
        {
            return this.Remove(item);
        }

        IMsgThread IMobileList<IMsgThread>.this[int index]
        {
            get { return this[index]; }
        }

    }

    /// <summary>
    /// One chat thread, backed by a BaseWeChatChatRecord. It owns its message list and marks itself
    /// modified when messages are inserted or deleted.
    /// </summary>
    internal class WeChatThread : BaseMsgThread<BaseWeChatChatRecord>, IWeChatThread
    {
        private WeChatManager owner;

        private WeChatMsgItemList items;
        IMsgItemList IMsgThread.Items { get { return this.items; } }

        /// <summary>
        /// Set by WeChatThreadList.Add from the list's running counter.
        /// </summary>
        internal int autoid;
        /// <summary>
        /// Highest local message id known for this thread. IncLocalId hands out the next id to new
        /// messages.
        /// </summary>
        internal int maxlocalid;

        internal WeChatThread(WeChatManager owner)
        {
            this.owner = owner;
            // The list's ItemChanged event is hooked right after it is created, so later inserts
            // and deletes reach OnSmsItemChanged.
            this.items = new WeChatMsgItemList(this);
            ((DataItemListInternal)this.items).ItemChanged += new DataItemChangeEventHandler(this.OnSmsItemChanged);
        }

        internal WeChatThread(WeChatManager owner, BaseWeChatChatRecord record)
            : base(record)
        {
            this.owner = owner;
            this.items = new WeChatMsgItemList(this);
            ((DataItemListInternal)this.items).ItemChanged += new DataItemChangeEventHandler(this.OnSmsItemChanged);
        }

        /// <summary>
        /// Only raises the maximum. With maxlocalid 7, id 5 leaves it at 7 and id 9 raises it to 9.
        /// </summary>
        public void UpdateLocalId(int id)
        {
            if (id > this.maxlocalid)
                maxlocalid = id;
        }

        /// <summary>
        /// Increments first and returns the new value, so with maxlocalid 9 the caller gets 10.
        /// </summary>
        public int IncLocalId()
        {
            maxlocalid = maxlocalid + 1;
            return maxlocalid;
        }

        /// <summary>
        /// After the base copy, the WeChat-specific fields are copied only when the source is an
        /// IWeChatThread; other sources get only the base fields.
        /// </summary>
        public override void Assign(object source)
        {
            base.Assign(source);

            IWeChatThread smsThread = source as IWeChatThread;

            if (smsThread != null)
            {
                Id = smsThread.Id;
                this.HeadImage = smsThread.HeadImage;
                base.Snippet = smsThread.Snippet;
                this.UnReadCount = smsThread.UnReadCount;
            }
        }

        /// <summary>
        /// Inserting, deleting or deleted-list syncing a message marks the thread modified, but
        /// only from Unchanged, so a thread already in another state keeps that state.
        /// </summary>
        private void OnSmsItemChanged(object sender, DataItemChangeEventArgs e)
        {
            switch (e.Action)
            {
                case DataItemAction.Inserted:
                case DataItemAction.Deleted:
                case DataItemAction.ModifyDeletedListSync:
                    {
                        if (this.ItemState == DataItemState.Unchanged)
                        {
                            this.SetModified();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// A thread that becomes ReadyToDelete clears its messages along with it.
        /// </summary>
        protected override void OnItemChanged(DataItemAction action)
        {
            base.OnItemChanged(action);

            if (this.ItemState == DataItemState.ReadyToDelete)
            {
                this.items.Clear();
            }


        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            AsyncTask result = new AsyncTask(completed, userState);
            result.Start();
            return result;
        }

        /// <summary>
        /// Builds the thread's save tree and queues it on the manager's transaction before
        /// returning it.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            AsyncTask result = GetSaveTask(completed, userState);
            Owner.AddTaskDelayCommit(result);
            return result;
        }

        /// <summary>
        /// The thread's own SaveWeChatThreadTask is added only if the thread has changes. Its
        /// message list's save task is always added, and that call also queues the message task on
        /// the transaction.
        /// </summary>
        internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            MultiAsyncTask result = new MultiAsyncTask(null, null);

            //如果未被修改过，则不更新自身。如果是新添加的，则可能被修改过
            if (HasChange)
            {
                result.Add(new SaveWeChatThreadTask(this, completed, userState));
            }

            result.Add(Items.GetSaveTask(null, null, null));

            return result;
        }

        private static bool ContainsNumber(string value, IEnumerable<string> list)
        {
            foreach (string item in list)
            {
                if (PhoneNumberUtils.compare(value, item, true))
                {
                    return true;
                }
            }

            return false;
        }

        public WeChatManager Owner
        {
            get { return this.owner; }
        }

        public WeChatMsgItemList Items
        {
            get { return this.items; }
        }

        /// <summary>
        /// These properties read and write the underlying Record directly, with no change tracking
        /// of their own.
        /// </summary>
        public int UnReadCount
        {
            get { return this.Record.unreadcount; }
            set { this.Record.unreadcount = value; }
        }

        public string StrRes
        {
            set { this.Record.strres = value; }
            get { return this.Record.strres; }
        }

        public byte[] ByteRes
        {
            set { this.Record.byres = value; }
            get { return this.Record.byres; }
        }

        public String[] HeadImage
        {
            set { this.Record.chatImage = value; }
            get { return this.Record.chatImage; }
        }

        public string Id
        {
            set { this.Record.id = value; }
            get { return this.Record.id; }
        }

    }

    /// <summary>
    /// Messages of one thread. Save tasks go to the manager reached through the owning thread.
    /// </summary>
    internal class WeChatMsgItemList : BaseMsgItemList<WeChatMsgItem, IWeChatMsgItem>, IWeChatMsgItemList
    {
        private WeChatManager smsManager;
        private WeChatThread owner;
        /// <summary>
        /// True only for a list built from the manager constructor, which sets no owning thread.
        /// </summary>
        private bool isLoadAll;

        internal WeChatMsgItemList(WeChatThread thread)
        {
            this.owner = thread;
            this.smsManager = thread.Owner;
        }

        internal WeChatMsgItemList(WeChatManager smsManager)
        {
            this.smsManager = smsManager;
            this.isLoadAll = true;
        }

        protected override bool OnLoad(AsyncTask task, object userState)
        {
            return true;
        }

        IWeChatMsgItem IWeChatMsgItemList.Find(long servierid)
        {
            return Find(servierid);
        }

        /// <summary>
        /// Linear scan that returns the first message with an equal ServerId, or null when none
        /// matches.
        /// </summary>
        public WeChatMsgItem Find(long servierid)
        {
            foreach (WeChatMsgItem item in this)
            {
                if (item.ServerId == servierid)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// The list is sorted by time before GetChanges is enumerated. Each changed message's save
        /// task is added, then the whole MultiAsyncTask is queued on the thread owner's
        /// transaction.
        /// </summary>
        public override AsyncTask GetSaveTask(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCallback, object userState)
        {
            MultiAsyncTask result = new MultiAsyncTask(allCompleted, userState);

            //只按时间升序排序，但时间相同时不能保证顺序
            ListSort(delegate(WeChatMsgItem t1, WeChatMsgItem t2) { return TimeComparer(t1, t2); });
            foreach (WeChatMsgItem item in GetChanges())
            {
                result.Add(item.GetSaveTask(itemCallback, userState));
            }

            owner.Owner.AddTaskDelayCommit(result);

            return result;
        }

        /// <summary>
        /// The new message takes its LocalId from the owning thread's IncLocalId, so local ids grow
        /// within each thread.
        /// </summary>
        public IMsgItem Add(string number, string body)
        {
            WeChatMsgItem item = new WeChatMsgItem(this.owner, number, body);
            base.Add(item);
            return item;
        }

        public override MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Synchronize | MobileSyncMethods.Serialize | MobileSyncMethods.SelfMove; }
        }

        /// <summary>
        /// Write support depends on the owning thread's device advertising SupportAirTraffic;
        /// otherwise the list is read-only.
        /// </summary>
        public override MobileSyncSupports SyncSupports
        {
            get
            {
                if (this.owner != null && this.owner.Owner.Device.BaseDevice.Info.SupportAirTraffic)
                {
                    return MobileSyncSupports.Read | MobileSyncSupports.Write;
                }

                return MobileSyncSupports.Read;
            }
        }

        public WeChatThread Owner
        {
            get { return this.owner; }
        }

        public bool LoadAllMsg
        {
            get { return isLoadAll; }
        }

        bool IMobileList<IMsgItem>.Remove(IMsgItem item)
        {
            return this.Remove(item);
        }

        IMsgItem IMobileList<IMsgItem>.this[int index]
        {
            get { return this[index]; }
        }
    }

    /// <summary>
    /// One message record with its attachment list. Clearing happens in cascade when the message
    /// becomes ReadyToDelete.
    /// </summary>
    internal class WeChatMsgItem : BaseMsgItem<BaseWeChatMsgRecord>, IWeChatMsgItem
    {
        private WeChatThread thread;

        private WeChatAttachmentList attachments;

        internal int autoid;

        private string[] headImages;

        internal WeChatMsgItem(WeChatThread thread)
        {
            this.attachments = new WeChatAttachmentList(this);
            this.thread = thread;
        }

        internal WeChatMsgItem(WeChatThread thread, BaseWeChatMsgRecord record)
            : base(record)
        {
            this.thread = thread;
            this.attachments = new WeChatAttachmentList(this);
        }

        /// <summary>
        /// Chains to the thread-only constructor, then takes the next local id from the thread. For
        /// example, a thread at maxlocalid 4 gives this message LocalId 5.
        /// </summary>
        internal WeChatMsgItem(WeChatThread thread, string number, string body)
            : this(thread)
        {

            LocalId = thread.IncLocalId();
            Number = number;
            Body = body;
        }

        /// <summary>
        /// TableId, ServerId and MsgType are copied only when the source is an IWeChatMsgItem.
        /// </summary>
        public override void Assign(object source)
        {
            base.Assign(source);

            IWeChatMsgItem item = source as IWeChatMsgItem;

            if (item != null)
            {
                this.TableId = item.TableId;
                this.ServerId = item.ServerId;
                this.MsgType = item.MsgType;
            }

        }

        /// <summary>
        /// A message that becomes ReadyToDelete clears its attachments.
        /// </summary>
        protected override void OnItemChanged(DataItemAction action)
        {
            base.OnItemChanged(action);

            if (this.ItemState == DataItemState.ReadyToDelete)
            {
                this.attachments.Clear();
            }
        }

        /// <summary>
        /// Builds the message's save tree and queues it on the manager's transaction through the
        /// thread's owner.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            AsyncTask result = GetSaveTask(completed, userState);
            thread.Owner.AddTaskDelayCommit(result);
            return result;
        }

        /// <summary>
        /// The MultiAsyncTask wraps only the attachment list's save task; the completed and
        /// userState arguments are not passed on.
        /// </summary>
        internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            MultiAsyncTask result = new MultiAsyncTask(null, null);

            result.Add(Attachments.GetSaveTask(null, null, null));

            return result;
        }

        public WeChatThread Thread
        {
            get { return this.thread; }
        }

        public string ThreadId
        {
            get { return this.thread.Id; }
        }

        public int TableId
        {
            set { this.Record.tableid = value; }
            get { return this.Record.tableid; }
        }

        public int LocalId
        {
            set { this.Record.localid = value; }
            get { return this.Record.localid; }
        }

        public long ServerId
        {
            set { this.Record.serverid = value; }
            get { return this.Record.serverid; }
        }

        /// <summary>
        /// Stored in the record's number field.
        /// </summary>
        public string ContactId
        {
            set { this.Record.number = value; }
            get { return this.Record.number; }
        }

        IAttachmentList IMsgItem.Attachments
        {
            get { return this.attachments; }
        }

        public WeChatAttachmentList Attachments
        {
            get { return this.attachments; }
        }


        /// <summary>
        /// Shares Record.localid with LocalId, so setting either changes both.
        /// </summary>
        public int Id
        {
            set { this.Record.localid = value; }
            get { return this.Record.localid; }
        }

        /// <summary>
        /// Held on the item itself, not in the Record, so Assign and record-based saves don't carry
        /// it.
        /// </summary>
        public string[] HeadImage { set { this.headImages = value; } get { return this.headImages; } }

        MsgType IMsgItem2.MsgType { get { return this.MsgType; } }

        MsgNoticeType IMsgItem2.NoticeType { get { return this.NoticeType; } }

        string IMsgItem2.ToNumber { get { return this.ToNumber; } }

        string IMsgItem2.ToName { get { return this.ToName; } }
    }

    /// <summary>
    /// Contacts for the manager's account, with a SyncState of its own. Save queues a
    /// MultiAsyncTask of changed contacts on the manager's transaction.
    /// </summary>
    internal class WeChatContactItemList : DataItemList<WeChatContactItem, IWeChatContactItem>, IWeChatContactItemList
    {
        private WeChatManager wechatManager;
        private SyncState syncState;

        internal WeChatContactItemList(WeChatManager manager)
        {
            this.wechatManager = manager;
        }

        /// <summary>
        /// Starts a LoadWeChatContactListTask right away, using the default load way, and returns
        /// it.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            LoadWeChatContactListTask task = new LoadWeChatContactListTask(this, MobileResLoadWay.Default, callback, userState);
            task.Start();
            return task;
        }

        IWeChatContactItem IWeChatContactItemList.Find(string userName)
        {
            return Find(userName);
        }

        /// <summary>
        /// Compares with InvariantCultureIgnoreCase and returns the first match or null. A contact
        /// whose UserName is null throws during the scan.
        /// </summary>
        public WeChatContactItem Find(string userName)
        {
            foreach (WeChatContactItem item in this)
            {
                if (item.UserName.Equals(userName, StringComparison.InvariantCultureIgnoreCase))
                    return item;
            }
            return null;
        }

        protected override void OnItemChanged(DataItemChangeEventArgs e)
        {
            base.OnItemChanged(e);
        }

        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return Save(callback, null, userState);
        }

        /// <summary>
        /// Builds the save task and queues it on the manager's transaction before returning it.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, object userState)
        {
            AsyncTask result = GetSaveTask(completed, itemCallback, userState);
            wechatManager.AddTaskDelayCommit(result);
            return result;
        }

        /// <summary>
        /// Only builds the MultiAsyncTask from changed contacts; queuing is left to Save.
        /// </summary>
        internal AsyncTask GetSaveTask(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCallback, object userState)
        {
            MultiAsyncTask result = new MultiAsyncTask(allCompleted, userState);
            foreach (WeChatContactItem item in GetChanges())
            {
                result.Add(item.GetSaveTask(itemCallback, userState));
            }
            return result;
        }

        /// <summary>
        /// Creates the contact bound to this list's manager and adds it to the list.
        /// </summary>
        public WeChatContactItem Add(string wechatid, string userName, WechatContactType type, int flag, string encodename)
        {
            WeChatContactItem item = new WeChatContactItem(this.wechatManager, wechatid, userName, type, flag, encodename);
            this.Add(item);
            return item;
        }

        IWeChatContactItem IWeChatContactItemList.Add(string wechatid, string userName, WechatContactType type, int flag, string encodename)
        {
            return Add(wechatid, userName, type, flag, encodename);
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Synchronize | MobileSyncMethods.Serialize | MobileSyncMethods.SelfMove; }
        }

        public SyncState SyncState
        {
            internal set { this.syncState = value; }
            get { return this.syncState; }
        }

        /// <summary>
        /// Write support is reported only when the manager's device advertises SupportAirTraffic.
        /// </summary>
        public MobileSyncSupports SyncSupports
        {
            get
            {
                if (this.Owner != null && this.Owner.Device.BaseDevice.Info.SupportAirTraffic)
                {
                    return MobileSyncSupports.Read | MobileSyncSupports.Write;
                }

                return MobileSyncSupports.Read;
            }
        }

        public WeChatManager Owner
        {
            get { return this.wechatManager; }
        }
    }

}
