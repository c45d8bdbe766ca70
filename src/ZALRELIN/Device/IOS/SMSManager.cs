/*
 * Manages the SMS store of an iOS device: it owns the thread list and the manager-wide message
 * list, sends edits through one Transaction, and picks how data is loaded and saved (backup,
 * restore or file transfer) from the device's capabilities. Tasks queued during a transaction
 * become one SaveSmsTask at commit time, through the Commiting handler wired in the constructor.
 * ClearAll can run a load first, then a clear that begins a transaction, queues ClearAllSmsTask
 * and waits on the commit, whose callback resets the in-memory state. Message account ids are
 * resolved against the SMS preferences plist in the backup folder and cached per login.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.IOS.SMS;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// 实现短信数据处理的接口
    /// </summary>
    internal class SMSManager : ISmsManager, IMobileResManager, IMobileTransaction, IDisposable, IMediaCapacitability,
        IMobilePrepareSaveSync, IMobilePrepareLoadSync, IMobileResLoadWay, IMobileResDBSize
    {
        /// <summary>
        /// Reported by the public Capacitabilities property; the explicit IMediaCapacitability
        /// property returns its own fixed set.
        /// </summary>
        private SmsCapacitabilities capacitities = SmsCapacitabilities.Read
            | SmsCapacitabilities.Backup;

        private IOSDevice device;

        private SmsThreadList threads;
        private SmsItemList allSms;

        private Transaction transaction;

        internal String giMsgAccount_id = null;
        internal String giMsgAccount_login = null;
        internal String gSMSAccount_id = null;
        internal String gSMSAccount_login = null;

        /// <summary>
        /// Cache from login to account id, with null stored as the empty string; CheckAddAccount
        /// creates it on first use, so each login is resolved against the plist once per manager.
        /// </summary>
        private Dictionary<String, String> accounts;

        /// <summary>
        /// Last thread id handed out; SmsThreadList.Add pre-increments it, so a value of 7 gives
        /// the next new thread the id 8.
        /// </summary>
        internal int maxThreadId;

        /// <summary>
        /// Last message id handed out; SmsItemList.Add pre-increments it for every new message in
        /// any thread.
        /// </summary>
        internal int maxMsgId;

        /// <summary>
        /// ClearWorker sets it before committing the clear, and OnClearAll resets it whatever the
        /// result.
        /// </summary>
        internal bool isClearing = false;

        internal IList<String> attachmentFiles = null;

        #region 构造函数

        public SMSManager(IOSDevice device)
        {
            this.device = device;
            this.threads = new SmsThreadList(this);
            this.allSms = new SmsItemList(this);

            this.transaction = new Transaction();
            // Without this handler a commit would not turn the queued SyncSmsAsyncTask entries
            // into a save.
            this.transaction.Commiting += new AsyncTaskWorkCallback(OnCommiting);
        }

        ~SMSManager()
        {
            // The finalizer passes false, which rolls nothing back.
            Dispose(false);
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Discards any queued edits that were not committed.
                this.transaction.Rollback();
            }
        }
        #endregion

        #region 内部方法

        /// <summary>
        /// 将当前数据全部标记为Modified（发生连接变化后使用）
        /// </summary>
        public void MarkDirted()
        {
            // Any state other than Clean makes PrepareSave reload the threads and lets ClearAll
            // load them before clearing.
            this.threads.SyncState = SyncState.Modified;
            this.allSms.SyncState = SyncState.Modified;
        }

        /// <summary>
        /// Registers the account for a login if needed, then returns the login to store. A null or
        /// empty login gives back the current default login for its kind. The account is registered
        /// before the defaults are read, so a first call can set them itself.
        /// </summary>
        internal string CheckAddAccountLogin(string accountLogin, bool isMadrid)
        {
            CheckAddAccount(accountLogin, isMadrid);
            if (String.IsNullOrEmpty(accountLogin))
            {
                if (isMadrid)
                {
                    return this.giMsgAccount_login;
                }
                else
                {
                    return this.gSMSAccount_login;
                }
            }
            else
            {
                return accountLogin;
            }
        }

        /// <summary>
        /// Looks up the account id for a login, in this order: the cache; a LoginAs match in the
        /// plist; a new account added to the loaded plist; a new account in a fresh plist when no
        /// file exists or reading it failed. The result is then cached under the login. Example:
        /// first call with "" and isMadrid true and no plist file: NewAccount writes a fresh plist,
        /// and since the default iMessage id is still empty, "" becomes the default login and the
        /// new GUID the default id.
        /// </summary>
        internal string CheckAddAccount(String accountLogin, bool isMadrid)
        {
            if (this.accounts == null)
            {
                this.accounts = new Dictionary<string, string>();
            }
            // Null and empty logins share one cache entry and are matched against LoginAs as the
            // empty string.
            if (accountLogin == null)
            {
                accountLogin = String.Empty;
            }

            String id;
            if (!this.accounts.TryGetValue(accountLogin, out id))
            {
                //check inservice sms has user
                // The copy the SMS pull brought into the backup folder, which SMSMbdbBuildTask
                // restores with the database.
                String inserviceSmsPath = PathUtils.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder,
                    this.device.BaseDevice.Info.UDID,
                    this.device.BaseDevice.GetBackupFilePath("HomeDomain", "Library/Preferences/com.apple.imservice.SMS.plist"));
                bool isExistsAccount = false;
                if (File.Exists(inserviceSmsPath))
                {
                    try
                    {
                        NSDictionary inserviceSms = NSDictionary.FromFile(inserviceSmsPath);
                        NSDictionary Accounts = inserviceSms.TryGetDict("Accounts");
                        if (Accounts != null)
                        {
                            foreach (KeyValuePair<string, object> account in Accounts)
                            {
                                // The cast expects each Accounts entry to be a dictionary; any
                                // exception here is logged and leaves id unset, which leads to the
                                // fresh-plist path below.
                                if (String.Equals(((NSDictionary)account.Value).TryGetString("LoginAs"), accountLogin))
                                {
                                    id = account.Key;
                                    isExistsAccount = true;
                                    break;
                                }
                            }
                        }
                        // A login, empty or not, that matches no LoginAs entry is added to the
                        // loaded plist here.
                        if (!isExistsAccount)
                        {
                            id = NewAccount(inserviceSmsPath, inserviceSms, accountLogin);
                            isExistsAccount = true;
                        }
                    }
                    catch (Exception e)
                    {
                        Loger.Error(e);
                    }
                }
                // Reached when no plist file exists or reading it threw; NewAccount then writes a
                // dictionary holding only this account to that path.
                if (String.IsNullOrEmpty(id))
                {
                    id = NewAccount(inserviceSmsPath, null, accountLogin);
                }

                //make sure save account
                if (!String.Equals(accountLogin, "E:dummy", StringComparison.OrdinalIgnoreCase))
                {
                    if (isMadrid)
                    {
                        // Only the first login registered for each kind becomes its default; later
                        // logins leave the defaults as they are.
                        if (String.IsNullOrEmpty(giMsgAccount_id))
                        {
                            giMsgAccount_id = id;
                            giMsgAccount_login = accountLogin;
                        }
                    }
                    else
                    {
                        if (String.IsNullOrEmpty(gSMSAccount_id))
                        {
                            gSMSAccount_id = id;
                            gSMSAccount_login = accountLogin;
                        }
                    }
                }
                // Reached only on a cache miss, so the key is not present yet.
                this.accounts.Add(accountLogin, id);
            }
            // Falls back to the default id of the kind when the resolved id is empty.
            if (String.IsNullOrEmpty(id))
            {
                if (isMadrid)
                {
                    id = this.giMsgAccount_id;
                }
                else
                {
                    id = this.gSMSAccount_id;
                }
            }
            return id;
        }

        /// <summary>
        /// Adds an account under an upper-case GUID, lists it as online and active with a status
        /// entry, creates the folder if missing and saves the whole dictionary to the path as a
        /// binary plist. A null dictionary starts from an empty one, so the saved file then holds
        /// only this account. The relay flags are written as false, and DisplayName comes from
        /// TrimBefore applied to the login with ':'.
        /// </summary>
        private String NewAccount(String inserviceSmsPath, NSDictionary inserviceSms, String accountLogin)
        {
            if (inserviceSms == null)
            {
                inserviceSms = new NSDictionary();
            }

            String id = Guid.NewGuid().ToString().ToUpper();
            NSDictionary account = inserviceSms.CheckAddDict("Accounts").CheckAddDict(id);
            account["DisplayName"] = StringUtils.TrimBefore(accountLogin, ':');
            account["canRelayMMS"] = false;
            account["LoginAs"] = accountLogin;
            account["canRelaySMS"] = false;
            account["isSMSRelayCapable"] = false;

            inserviceSms.CheckAddArray("OnlineAccounts").Add(id);
            inserviceSms.CheckAddArray("ActiveAccounts").Add(id);
            NSDictionary status = inserviceSms.CheckAddDict("Status").CheckAddDict(id);
            status["FZPersonStatus"] = 4;

            //save
            FileInfo file = new FileInfo(inserviceSmsPath);
            if (!file.Directory.Exists)
            {
                file.Directory.Create();
            }
            inserviceSms.Save(inserviceSmsPath, NSPropertyListFormat.Binary);

            return id;
        }
        #endregion

        #region IMobileTransaction Members

        /// <summary>
        /// 获取一个值，判断短信是否处于正在进行的事务中
        /// </summary>
        /// <value></value>
        public bool InTransaction
        {
            get
            {
                return this.transaction.InTransaction;
            }
        }

        /// <summary>
        /// 操作批量提交量
        /// </summary>
        public int BatchCount
        {
            get
            {
                // The same value Commit() passes as its batch count.
                return -1;
            }
        }

        /// <summary>
        /// 开始一个短信交易
        /// </summary>
        /// <returns>true表示开始交易成功，false表示无法开始交易（交易已经开始）</returns>
        public bool BeginTransaction()
        {
            // Returns true whatever state the transaction was in before.
            this.transaction.Begin();
            return true;
        }

        /// <summary>
        /// 回滚上一个未提交的交易
        /// </summary>
        public void Rollback()
        {
            this.transaction.Rollback();
        }

        /// <summary>
        /// 提交上一个过期交易
        /// </summary>
        public IAsyncTask Commit()
        {
            return this.Commit(-1, null, null);
        }

        /// <summary>
        /// 提交上一个过期交易（分批）
        /// </summary>
        /// <returns>可能作为异步存在的任务</returns>
        public IAsyncTask Commit(SyncCompletedHandler callback, object userState)
        {
            return this.transaction.Commit(-1, callback, userState);
        }

        /// <summary>
        /// 提交上一个过期交易（分批）
        /// </summary>
        /// <returns>可能作为异步存在的任务</returns>
        public IAsyncTask Commit(int batchCount, SyncCompletedHandler callback, object userState)
        {
            return this.transaction.Commit(batchCount, callback, userState);
        }

        /// <summary>
        /// DoCommit later collects the queued tasks that are SyncSmsAsyncTask.
        /// </summary>
        internal void AddTask(AsyncTask task)
        {
            this.transaction.AddTask(task);
        }

        internal void AddTaskDelayCommit(AsyncTask task)
        {
            this.transaction.AddTaskDelayCommit(task);
        }

        /// <summary>
        /// 等待提交，直到前述所有任务完成
        /// </summary>
        /// <param name="callback">完成通知回调</param>
        /// <param name="userState">自定义参数</param>
        /// <returns>可能的异步任务</returns>
        public IAsyncTask WaitCommit(SyncCompletedHandler callback, object userState)
        {
            return this.transaction.WaitCommit(callback, userState);
        }

        /// <summary>
        /// Runs on each commit; when no tasks are committing it reports success and does no work.
        /// </summary>
        private bool OnCommiting(AsyncTask task, object userState)
        {
            if (this.transaction.CommitingTaskCount > 0)
            {
                return this.DoCommit(task, null);
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Marks the thread statistics dirty so that SMSCount recounts, then runs every committing
        /// SyncSmsAsyncTask as one SaveSmsTask inside the commit task. With none, the commit still
        /// succeeds.
        /// </summary>
        private bool DoCommit(AsyncTask task, object userState)
        {
            threads.MarkStatDirtied();

            bool success = true;
            ICollection<SyncSmsAsyncTask> syncTaskList = this.transaction.GetCommitingTasks<SyncSmsAsyncTask>();

            if (syncTaskList.Count > 0)
            {
                success = task.ExecuteTask(new SaveSmsTask(this, syncTaskList, null, null), 1);
            }
            return success;
        }

        #endregion

        #region IClearableList Members

        /// <summary>
        /// 清空所有数据，异步
        /// </summary>
        /// <param name="completed">完成时通知的回调方法</param>
        /// <param name="userState">回调方法的自定义参数</param>
        /// <returns>异步操作任务，用来中断异步操作</returns>
        public IAsyncTask ClearAll(bool needLoad, SyncCompletedHandler completed, object userState)
        {
            MultiAsyncTask task = new MultiAsyncTask(completed, userState);
            // Loads first only when the caller asks for it and the thread list is not Clean.
            if (needLoad && this.threads.SyncState != SyncState.Clean)
            {
                task.Add(this.threads.GetLoadTask(null, null));
            }
            task.Add(new AsyncTask(ClearWorker, null));
            task.Start();
            return task;
        }

        /// <summary>
        /// 清空所有数据，异步
        /// </summary>
        /// <param name="completed">完成时通知的回调方法</param>
        /// <param name="userState">回调方法的自定义参数</param>
        /// <returns>异步操作任务，用来中断异步操作</returns>
        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            return this.ClearAll(true, completed, userState);
        }

        /// <summary>
        /// Skips all work when the thread list is Clean and both the thread count and SMSCount are
        /// zero. Otherwise it removes the threads from memory, queues ClearAllSmsTask and blocks
        /// this task until the commit ends; OnClearAll then settles the in-memory state.
        /// </summary>
        private bool ClearWorker(AsyncTask task, object userState)
        {
            if (this.threads.SyncState == SyncState.Clean && this.threads.Count == 0 && this.SMSCount == 0)
            {
                return true;
            }

            //清除时不能再读！！
            this.isClearing = true;

            this.BeginTransaction();

            this.threads.Clear();
            this.transaction.AddTask(new ClearAllSmsTask(this, null, null));
            return task.WaitTaskDone(this.Commit(OnClearAll, null));
        }

        /// <summary>
        /// On success it accepts the removals, sets the cached statistics to zero while leaving
        /// them dirtied (so SMSCount sums zero threads), empties the manager-wide list, bumps the
        /// version and marks both lists Clean. On failure only the thread list changes, to Dirty.
        /// </summary>
        private void OnClearAll(object sender, SyncCompletedEventArgs e)
        {
            threads.MarkStatDirtied();

            this.isClearing = false;
            if (e.Result == SyncResult.Succeeded)
            {
                //删除内存中的数据
                this.threads.AcceptChanges();

                this.threads.StatItem.IsDirtied = true;
                this.threads.StatItem.Count = 0;
                this.threads.StatItem.Size = 0;

                this.allSms.ListClear();

                this.threads.IncVersion();
                this.threads.SyncState = SyncState.Clean;
                this.allSms.SyncState = SyncState.Clean;
            }
            else
            {
                this.threads.SyncState = SyncState.Dirty;
            }
        }

        #endregion

        #region IMobilePrepareLoadSync Members

        /// <summary>
        /// Starts a backup check-load task only when the purpose is not FileTransfer and the device
        /// can't relay files; otherwise it starts nothing and returns null.
        /// </summary>
        public IAsyncTask CheckLoad(PurposeOfPrepareLoad purpose, SyncCompletedHandler completed, object userState)
        {
            if (purpose != PurposeOfPrepareLoad.FileTransfer && !this.device.BaseDevice.Info.SupportFileRelay)
            {
                IOSBackupCheckLoadTask checkTask = new IOSBackupCheckLoadTask(
                    this.device, completed, userState);
                checkTask.Start();
                return checkTask;
            }
            else
            {
                return null;
            }
        }

        #endregion

        #region IMobilePrepareSaveSync Members

        /// <summary>
        /// 准备保存上下文
        /// </summary>
        /// <param name="purpose"></param>
        /// <param name="completed"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                // Overwrite and Merge need the current threads in memory: a Clean list completes
                // at once with a successful dummy task, and any other state loads the threads
                // first.
                case PurposeOfPrepareSave.Overwrite:
                case PurposeOfPrepareSave.Merge:
                    {
                        if (this.threads.SyncState == SyncState.Clean)
                        {
                            return new DummyAsyncTask(true, completed, userState);
                        }
                        else
                        {
                            return this.threads.Load(completed, userState);
                        }
                    }
                case PurposeOfPrepareSave.OverwriteAll:
                    {
                        // Loads the threads before clearing only when the iOS major version is
                        // below 6, e.g. 5.1 loads and then clears, while 7.0 clears at once.
                        return this.ClearAll(this.device.DeviceInfo.OSVersionCode.Major < 6, completed, userState);
                    }
                case PurposeOfPrepareSave.LoadAll:
                default:

                    // LoadAll and any purpose not listed throw.
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }

        /// <summary>
        /// 检查是否需要写入（可能需要保存Plist！）
        /// </summary>
        /// <returns>为true则return，否则继续匹配新建同步方式</returns>
        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            // Returns null without starting anything for LoadAll, and for a device with the ATC
            // back door when no backup restore is needed.
            if (purpose != PurposeOfPrepareSave.LoadAll)
            {
                // The restore goes through a backup when the device can't relay files, except for
                // OverwriteAll.
                bool isBackupRestore = !this.device.BaseDevice.Info.SupportFileRelay
                     && purpose != PurposeOfPrepareSave.OverwriteAll;
                if (!this.device.BaseDevice.Info.HasAtcBackDoor)
                {
                    // Without the ATC back door, every purpose except LoadAll goes through the
                    // restore check for the SMS database, which is told whether a backup restore
                    // is needed.
                    IOSRestoreCheckSaveTask dbWriter = new IOSRestoreCheckSaveTask(this.device, isBackupRestore,
                        CustomContentTypes.SMSDB, completed, userState);
                    dbWriter.Start();
                    return dbWriter;
                }
                else if (isBackupRestore)
                {
                    IOSBackupCheckLoadTask checkTask = new IOSBackupCheckLoadTask(
                        this.device, completed, userState);
                    checkTask.Start();
                    return checkTask;
                }
            }

            return null;
        }

        #endregion

        #region Properties
        public IOSDevice Device
        {
            get
            {
                return this.device;
            }
        }

        internal bool IsClearing
        {
            get
            {
                return this.isClearing;
            }
        }

        public int SMSCount
        {
            get
            {
                // While the statistics are current, their count is returned. Otherwise it counts
                // from memory: the sum of the threads' item counts if the threads are Clean
                // (threads of 3 and 5 messages give 8), else the manager-wide list's count if that
                // list is Clean, else 0.
                if (this.threads.StatItem.IsDirtied)
                {
                    if (this.threads.SyncState == SyncState.Clean)
                    {
                        int count = 0;
                        foreach (SmsThread thread in this.threads)
                        {
                            count += thread.Items.Count;
                        }
                        return count;
                    }
                    if (this.allSms.SyncState == SyncState.Clean)
                    {
                        return this.allSms.Count;
                    }
                    return 0;
                }
                else
                {
                    return this.threads.StatItem.Count;
                }
            }
        }

        ISmsThreadList ISmsManager.Threads
        {
            get
            {
                return this.threads;
            }
        }

        public SmsThreadList Threads
        {
            get
            {
                return this.threads;
            }
        }

        ISmsItemList ISmsManager.AllSms
        {
            get
            {
                return this.AllSms;
            }
        }

        public SmsItemList AllSms
        {
            get
            {
                return this.allSms;
            }
        }

        public SmsCapacitabilities Capacitabilities
        {
            get
            {
                return capacitities;
            }
        }

        public string[] SupportFileExtensions
        {
            get
            {
                return MediaManager.supportFileExtensions;
            }
        }

        public IEncodeParams EncodeParams
        {
            get
            {
                return ZALRELIN.Conversion.EPEncodeParams.Build(
                      this.device.DeviceInfo.ScreenSize,
                      MediaType.Sms,
                      MobilePlatformID.IOS
                      );
            }
        }

        #endregion

        #region ISmsManager Members

        public event SmsNotificationEventHandler SmsNotification
        {
            // Handlers are dropped on add and remove, so subscribers receive no notifications
            // through this event.
            add {}
            remove {}
        }

        #endregion

        #region IMediaCapacitability Members

        MediaCapacitability IMediaCapacitability.Capacitabilities
        {
            get
            {
                return (MediaCapacitability)
                    (MediaCapacitability.UseBuiltin
                   | MediaCapacitability.Show
                   | MediaCapacitability.Puttable
                   | MediaCapacitability.Getable);
            }
        }

        #endregion

        #region IMobileResManager Members
        public MobileResLoadWays LoadWays
        {
            get
            {
                // Direct file transfer is offered only outside backup mode on a device that can
                // relay files; otherwise loading goes through a backup.
                if (!this.device.BackupManager.InBackupMode && this.device.BaseDevice.Info.SupportFileRelay)
                {
                    return MobileResLoadWays.Database | MobileResLoadWays.FileTransfer;
                }
                else
                {
                    return MobileResLoadWays.Database | MobileResLoadWays.Backup;
                }
            }
        }

        long dbSize = 0;
        public long DBSize
        {
            get
            {
                return dbSize;
            }
            // Set from inside the assembly; it reads 0 until then.
            internal set
            {
                dbSize = value;
            }
        }

        #endregion



        #region IMessageManager 成员

        /// <summary>
        /// Always throws, so completed is never called and task is never assigned.
        /// </summary>
        public ISmsItem SendSms(string toNumber, string content, SmsType smsType, SyncCompletedHandler completed, out IAsyncTask task)
        {
            //不支持发送短信
            throw new NotSupportedException();
        }

        #endregion
    }
}
