/*
 * Manages voicemails on an iOS device. VoicemailManager owns a VoicemailList and a Transaction,
 * and Voicemail wraps one IOSVoicemailRecord. Item saves are queued as tasks on the transaction.
 * When it commits, the Commiting handler collects all pending SyncVoicemailAsyncTask entries and
 * saves them together through one SaveVoicemailItemTask. ClearAll can load the list first, then
 * clears it and commits a ClearAllVoicemailListTask, and OnClearAll records the outcome in the
 * list's SyncState. The manager also keeps the largest Id and uid seen, which Voicemail's
 * constructors raise on load and increase to number new items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Conversion;
using ZALRELIN.Device.IOS.VoiceMail;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Holds the device, the voicemail list and one transaction, which is shared by item saves and
    /// clears.
    /// </summary>
    internal class VoicemailManager :
        IVoicemailManager
    {
        private IOSDevice device;
        private VoicemailList voicemailList;
        private Transaction transaction;

        // 记录最大ID和UID
        internal long maxId;
        /// <summary>
        /// Both start at 0 and are raised by the loading Voicemail constructor; the creating
        /// constructor increments them first, so after loading Ids 3 and 7 a new voicemail gets Id
        /// 8, and the first new item on an empty list gets 1.
        /// </summary>
        internal long maxuid;

        public VoicemailManager(IOSDevice device)
        {
            this.device = device;
            this.voicemailList = new VoicemailList(this);
            this.transaction = new Transaction();

            // The handler runs when the transaction commits and turns the queued voicemail tasks
            // into one batched save.
            this.transaction.Commiting += this.OnCommiting;
        }

        /// <summary>
        /// The finalizer calls Dispose(false), which does nothing; the transaction is rolled back
        /// only by an explicit Dispose.
        /// </summary>
        ~VoicemailManager()
        {
            this.Dispose(false);
        }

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

        #region ISupportMediaState 成员

        /// <summary>
        /// Any state other than OK makes PrepareSave and ClearAll with needLoad reload the list
        /// before they act.
        /// </summary>
        public void MarkDirted()
        {
            this.voicemailList.SyncState = SyncState.Outdated;
        }

        #endregion


        #region IMobileTransaction 成员

        public bool BeginTransaction()
        {
            this.transaction.Begin();
            return true;
        }

        public void Rollback()
        {
            this.transaction.Rollback();
        }

        public IAsyncTask Commit()
        {
            // Passes -1 as the batch count, the same value the BatchCount property reports.
            return this.Commit(-1, null, null);
        }

        public IAsyncTask Commit(int batchCount, SyncCompletedHandler callback, object userState)
        {
            return this.transaction.Commit(batchCount, callback, userState);
        }

        internal void AddTask(AsyncTask task)
        {
            this.transaction.AddTask(task);
        }

        internal void AddTaskDelayCommit(AsyncTask task)
        {
            // Used by Voicemail.Save and Voicemail.Put to queue their save tasks.
            this.transaction.AddTaskDelayCommit(task);
        }

        public IAsyncTask WaitCommit(SyncCompletedHandler callback, object userState)
        {
            return this.transaction.WaitCommit(callback, userState);
        }

        private bool OnCommiting(AsyncTask task, object userState)
        {
            // With no tasks being committed there is nothing to batch, so the commit step succeeds
            // at once.
            if (this.transaction.CommitingTaskCount <= 0)
                return true;

            return DoCommit(task, null);
        }

        private bool DoCommit(AsyncTask task, object userState)
        {
            bool isOK = true;

            // Only SyncVoicemailAsyncTask entries are gathered, and they run inside one
            // SaveVoicemailItemTask executed as a subtask; with none, the result stays true.
            ICollection<SyncVoicemailAsyncTask> voicemailsCommitingTasks = this.transaction.GetCommitingTasks<SyncVoicemailAsyncTask>();
            if (voicemailsCommitingTasks.Count > 0)
            {
                isOK = task.ExecuteTask(new SaveVoicemailItemTask(this, voicemailsCommitingTasks, null, null),
                    1.0);
            }

            return isOK;
        }

        #endregion


        #region IMobileClear 成员

        public IAsyncTask ClearAll(bool needLoad, SyncCompletedHandler completed, object userState)
        {
            MultiAsyncTask task = new MultiAsyncTask(completed, userState);
            // The load is added only when asked for and the list is not already OK; ClearWorker is
            // always added and runs after it.
            if (needLoad && this.voicemailList.SyncState != SyncState.OK)
            {
                task.Add(this.voicemailList.GetLoadTask(null, null));
            }
            task.Add(new AsyncTask(this.ClearWorker, null));
            task.Start();

            return task;
        }

        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            return this.ClearAll(true, completed, userState);
        }

        private bool ClearWorker(AsyncTask task, object userState)
        {
            bool ok = false;

            // A list that is loaded and already empty needs no device work; otherwise the list is
            // cleared, a clear-all task is queued and the worker waits for the commit.
            if (this.voicemailList.SyncState == SyncState.OK && this.voicemailList.Count == 0)
            {
                ok = true;
            }
            else
            {
                this.BeginTransaction();
                this.voicemailList.Clear();

                this.transaction.AddTask(new ClearAllVoicemailListTask(this, null, null));

                ok = task.WaitTaskDone(this.Commit(-1, this.OnClearAll, null));
            }

            return ok;
        }

        #endregion

        /// <summary>
        /// Success accepts the cleared state, raises the version and marks the list OK; failure
        /// marks it Error so the next PrepareSave reloads.
        /// </summary>
        private void OnClearAll(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Successful)
            {
                this.voicemailList.AcceptChanges();
                this.voicemailList.IncVersion();

                this.voicemailList.SyncState = SyncState.OK;
            }
            else
            {
                this.voicemailList.SyncState = SyncState.Error;
            }
        }

        #region IMobilePrepareLoadSync 成员

        /// <summary>
        /// Any purpose except Preview starts a backup check task and returns it; Preview returns
        /// null.
        /// </summary>
        public IAsyncTask CheckLoad(PurposeOfPrepareLoad purpose, SyncCompletedHandler completed, object userState)
        {
            // 备份
            if (purpose != PurposeOfPrepareLoad.Preview)
            {
                var task = new IOSBackupCheckLoadTask(device, completed, userState);
                task.Start();
                return task;
            }

            return null;
        }

        #endregion


        #region IMobilePrepareSaveSync 成员

        /// <summary>
        /// Check and Replace both make sure the list is loaded, starting a load only when its state
        /// is not OK; Clear passes needLoad false, so ClearWorker clears whatever the list holds
        /// now.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.Check:
                case PurposeOfPrepareSave.Replace:
                    if (this.voicemailList.SyncState == SyncState.OK)
                    {
                        return new DummyAsyncTask(true, completed, userState);
                    }
                    return this.voicemailList.Load(completed, userState);

                case PurposeOfPrepareSave.Clear:
                    return ClearAll(false, completed, userState);
                default:
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }

        /// <summary>
        /// Any purpose except Append starts a restore check task; Append returns null.
        /// </summary>
        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            // 还原
            if (purpose != PurposeOfPrepareSave.Append)
            {
                var task = new IOSRestoreCheckSaveTask(device, completed, userState);
                task.Start();
                return task;
            }

            return null;
        }

        #endregion


        #region IVoicemailManager 成员

        IVoicemailList IVoicemailManager.Voicemails
        {
            get { return this.voicemailList; }
        }

        #endregion

        public VoicemailList Voicemails
        {
            get { return this.voicemailList; }
        }

        #region MobileResManager 成员

        public IOSDevice Device
        {
            get
            {
                return this.device;
            }
        }

        public bool InTransaction
        {
            get
            {
                return this.transaction.InTransaction;
            }
        }

        public int BatchCount
        {
            get
            {
                return -1;
            }
        }
        #endregion

        #region IMobileMediaManager 成员

        /// <summary>
        /// The recording extensions plus wav, aif and amr, without leading dots.
        /// </summary>
        private static readonly string[] supportFileExtensions =
            {   "mp3", "m4a", "m4b", "m4r", "aac", 
                "wav", "aif", "amr"
            };

        public string[] SupportFileExtensions
        {
            get
            {
                return supportFileExtensions;
            }
        }

        #endregion


        /// <summary>
        /// Built on each read from the shared audio encode parameters.
        /// </summary>
        public IEncodeParams EncodeParams
        {
            get { return EPEncodeParams.BuildAudioEncodeParams(MobilePlatformID.SymbianOS); }
        }

        #region IMediaCapacitability 成员

        /// <summary>
        /// Voicemails can be exported, imported and renamed.
        /// </summary>
        public MediaCapacitability Capacitabilities
        {
            get
            {
                return MediaCapacitability.Export
                    | MediaCapacitability.Import
                    | MediaCapacitability.Rename;
            }
        }

        #endregion



        #region IMobileResLoadWay 成员

        /// <summary>
        /// Voicemails can be loaded both from a backup and from the device.
        /// </summary>
        public MobileResLoadWays LoadWays
        {
            get
            {
                return MobileResLoadWays.Backup | MobileResLoadWays.Device;
            }
        }

        #endregion
    }

    /// <summary>
    /// IVoicemail的实现
    /// </summary>
    internal class Voicemail
        : Base.BaseVoicemail<Base.IOSVoicemailRecord>, IVoicemail, IMobileAssignable
    {
        // 拥有者管理器
        private VoicemailManager owner;
        // 在本地的路径
        private string localPath;

        /// <summary>
        /// 构造新实例
        /// </summary>
        /// <param name="owner">拥有者管理器</param>
        /// <param name="record">初始数据</param>
        public Voicemail(VoicemailManager owner, Base.IOSVoicemailRecord record)
            : base(record)
        {
            // The loading constructor raises the owner's maxId and maxuid to this record's values,
            // so later new items are numbered above every loaded one.
            this.owner = owner;

            // 记录最大ID和UID
            if (record.Id > owner.maxId)
                owner.maxId = record.Id;

            if (record.uid > owner.maxuid)
                owner.maxuid = record.uid;

            // 计算本地文件路径
            this.localPath = this.GetLocalPath(true);

            // Size and ModifiedTime come from the local file only when a local path exists and the
            // file is on disk; otherwise they keep the values from the record.
            if (!string.IsNullOrEmpty(localPath))
            {
                // 读取文件大小和修改时间
                FileInfo fileInfo = new FileInfo(localPath);
                if (fileInfo.Exists)
                {
                    Size = fileInfo.Length;
                    ModifiedTime = fileInfo.LastWriteTime;
                }
            }
        }

        /// <summary>
        /// 构造新实例
        /// </summary>
        /// <param name="owner">拥有者管理器</param>
        public Voicemail(VoicemailManager owner, string number, DateTime time, double duration, VoicemailState state)
        {
            // The creating constructor takes fresh numbers from the owner, so each new voicemail
            // gets an Id and UID one above the largest seen so far.
            this.owner = owner;

            // 分配新ID
            this.Id = ++owner.maxId;
            this.UID = ++owner.maxuid;

            // 添加时间与修改时间设为指定时间
            this.Record.Number = number;
            // The added and modified times are both set to the given time.
            this.Record.AddedTime = this.Record.ModifiedTime = time;
            this.Record.Duration = duration;
            this.Record.State = state;

            // 默认标题与Number相同
            this.Record.Title = UnixPath.GetFileNameWithoutExtension(number);

            // The file name is the new Id with an .amr extension, matching the amr extension set
            // next.
            this.Record.FileName = UnixPath.ChangeExtension(this.Id.ToString(), ".amr");
            this.Record.Extension = "amr";
        }

        #region IMobileAssignable 成员

        // 从具有相应接口的对象拷贝属性值
        public override void Assign(object source)
        {
            // The base fields are copied first; the voicemail fields are copied only if source
            // implements IVoicemail, and any other source changes only what the base copies.
            base.Assign(source);
            IVoicemail mediaSource = source as IVoicemail;
            if (mediaSource != null)
            {
                // 基本信息
                this.Number = mediaSource.Number;
                this.Name = mediaSource.Name;
                this.State = mediaSource.State;
                this.Duration = mediaSource.Duration;
                this.AddedTime = mediaSource.AddedTime;
                this.ModifiedTime = mediaSource.ModifiedTime;
            }
        }

        #endregion

        #region IMobileItemSync 成员

        /// <summary>
        /// The save task is queued with a delayed commit and returned, so the caller can track it
        /// before the transaction commits.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            AsyncTask task = this.GetSaveTask(completed, userState);
            this.Owner.AddTaskDelayCommit(task);
            return task;
        }

        internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            return new SaveVoicemailTask(this, completed, userState);
        }

        #endregion

        #region IMobileStreamMedia 成员

        public Stream Open(FileStreamAccess mode, FileOptions options)
        {
            // The local path is computed again on each call and not taken from the stored
            // localPath field.
            return new FileMediaHelper(this.GetLocalPath(true)).Open(mode, options);
        }

        public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
        {
            return new FileMediaHelper(this.GetLocalPath(true)).Get(storage, completed, userState);
        }

        public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            // The file copy task starts here and is returned; the queued save task's handler then
            // waits for the copy unless the save was cancelled.
            AsyncTask task = new FileMediaHelper(this.GetLocalPath(true)).Put(source, completed, userState);
            SyncItemCompletedHandler completionHandler = (sender, e) =>
            {
                if (!e.Cancelled)
                    task.WaitDone();
            };

            this.Owner.AddTaskDelayCommit(this.GetSaveTask(completionHandler, null));

            return task;
        }
        #endregion


        #region Thumbnail

        public IAsyncTask GetThumbnail(IFileConsumer destStream, System.Drawing.Size resolution, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public IAsyncTask SetThumbnail(IFileProvider sourceStream, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        #endregion

        /// <summary>
        /// 拥有者对象
        /// </summary>
        public VoicemailManager Owner
        {
            get { return this.owner; }
        }

        /// <summary>
        /// The interface Id is the record's Id, boxed as an object.
        /// </summary>
        object IObjectIdKeyDataItem.Id
        {
            get { return this.Record.Id; }
        }

        /// <summary>
        /// Stored in the record's uid field, which is the same field the constructors compare with
        /// the owner's maxuid.
        /// </summary>
        public long UID
        {
            get
            {
                return this.Record.uid;
            }
            set
            {
                this.Record.uid = value;
            }
        }


        #region IVoicemail 成员

        /// <summary>
        /// The explicit IVoicemail members below pass straight through to the base class members.
        /// </summary>
        string IVoicemail.Number
        {
            get { return base.Number; }
            set { base.Number = value; }
        }

        string IVoicemail.Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }

        VoicemailState IVoicemail.State
        {
            get { return base.State; }
            set { base.State = value; }
        }

        #endregion


        #region IPlayableMedia 成员

        /// <summary>
        /// Read-only through IPlayableMedia, even though Assign sets Duration through the class.
        /// </summary>
        double IPlayableMedia.Duration
        {
            get { return base.Duration; }
        }

        #endregion

        #region IMedia 成员

        MediaCategoryType IMedia.Category
        {
            get { return base.Category; }
        }

        #endregion

        #region IBaseMetaInfo 成员

        string IBaseMetaInfo.Artist
        {
            get { return base.Artist; }
            set { base.Artist = value; }
        }

        string IBaseMetaInfo.Album
        {
            get { return base.Album; }
            set { base.Album = value; }
        }

        string IBaseMetaInfo.Genre
        {
            get { return base.Genre; }
            set { base.Genre = value; }
        }

        int IBaseMetaInfo.Year
        {
            get { return base.Year; }
            set { base.Year = value; }
        }

        #endregion
    }
}
