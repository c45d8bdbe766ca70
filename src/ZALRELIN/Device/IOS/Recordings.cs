/*
 * Manages voice memo recordings on an iOS device. RecordingManager loads them from the device
 * recording database into a RecordingList, saves pending changes through its transaction, and
 * clears them. Load queues an AsyncTask on the device's media sync scheduler. Its worker reads the
 * database and rebuilds the list, keeping items flagged as incremental or deleted that are still
 * held locally, and sets syncState. Save and ClearAll put each changed RecordingMedia's save task
 * into the transaction and commit it, and PrepareSave picks no work, a load or a clear.
 * RecordingList is a list of RecordingMedia bound to its manager, and RecordingMedia adds a folder
 * id to PlayableMedia.
 */
namespace ZALRELIN.Device.IOS
{
    #region using

    using System;
    using System.Collections.Generic;
    using System.IO;
    using ZALRELIN.Common;
    using ZALRELIN.Conversion;
    using ZALRELIN.Device.IOS.Medias;
    using ZALRELIN.Device.IOS.Protocols;
    using Syromex.Multimedia;

    #endregion 输入类库名字空间引用

    /// <summary>
    /// Owns one RecordingList and the syncSupports flags; syncState and transaction come from
    /// MediaManageBase and are driven by the load, save and clear paths below.
    /// </summary>
    internal class RecordingManager : MediaManageBase, IRecordingManager
    {
        /// <summary>
        /// 语音备忘数据中心
        /// </summary>
        private RecordingList recordingList;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="device"></param>
        public RecordingManager(IOSDevice device)
            : base(device)
        {
            // The list keeps this manager as owner, so RecordingMedia created through the list's
            // Add methods belong to this manager.
            this.recordingList = new RecordingList(this);
        }

        #region IMobileListSync 成员

        /// <summary>
        /// syncState is set to Loading before the task starts, so a caller that checks right after
        /// Load already sees Loading; the returned task can be waited on or watched through
        /// callback.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            AsyncTask task = this.GetLoadTask(callback, userState);
            this.syncState = SyncState.Loading;
            task.Start();
            return task;
        }

        /// <summary>
        /// The task is registered with the device's media sync scheduler but not started; ClearAll
        /// depends on this and starts it as part of its own MultiAsyncTask.
        /// </summary>
        private AsyncTask GetLoadTask(SyncCompletedHandler callback, object userState)
        {
            AsyncTask task = new AsyncTask(this.LoadWorker, null, callback, userState);
            device.MediaSyncScheduler.Add(task);
            return task;
        }

        // 加载
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private bool LoadWorker(AsyncTask task, object userState)
        {
            // The Synchronized attribute locks on this instance, so two LoadWorker calls on one
            // manager never overlap; the result is true only if syncState ends as OK.
            Loger.Info("<IOS_Recording> OnLoadWorker");
            // 支持内置录音。
            if (!device.BaseDevice.Info.SupportAirTraffic)
            {
                // syncSupports is per instance, so this flag follows this manager's device only.
                // The load still continues when Read is removed.
                syncSupports &= ~MobileSyncSupports.Read;
            }
            else
            {
                // Read is set again whenever the device reports support, so a later load can
                // restore the bit removed by an earlier one.
                syncSupports |= MobileSyncSupports.Read;
            }

            this.syncState = SyncState.Loading;
            // Progress is reported against this step count as IncStep is called after the database
            // opens, after the old list is scanned, after the rows are fetched and after they are
            // merged.
            task.StepCount = 5;
            // Blocks on the transaction's commit wait task before the database is opened, so the
            // read comes after a commit that is already running.
            task.WaitTaskDone(this.transaction.WaitCommitTaskDone());
            RecordingDBLoadTask recordingDBLoadTask = new RecordingDBLoadTask(this, true);
            // If the database subtask fails, the list is left untouched and the else branch sets
            // syncState to Error.
            if (task.ExecuteTask(recordingDBLoadTask))
            {
                task.IncStep();
                Loger.WriteLine(this.device.DeviceInfo.DisplayName + " VoiceMemosManager Begin Load", LogLevel.Loading);
                Dictionary<long, RecordingMedia> incrementals = new Dictionary<long, RecordingMedia>();
                Dictionary<long, RecordingMedia> deletedMedias = new Dictionary<long, RecordingMedia>();
                // Before the list is emptied, items with the Incremental or Deleted attribute are
                // kept by Id so their local state survives the reload; one item may go into both
                // maps, and Dictionary.Add throws if two items in one map share an Id.
                for (int i = recordingList.Count - 1; i >= 0; i--)
                {
                    RecordingMedia rec = (RecordingMedia)recordingList[i];
                    if ((rec.Attributes & MediaAttributes.Incremental) == MediaAttributes.Incremental)
                    {
                        incrementals.Add(rec.Id, rec);
                    }
                    if ((rec.Attributes & MediaAttributes.Deleted) == MediaAttributes.Deleted)
                    {
                        deletedMedias.Add(rec.Id, rec);
                    }
                }
                // The list is emptied and rebuilt from the database rows plus the held items.
                this.recordingList.ListClear();
                task.IncStep();
                this.BeginRead();
                // BeginRead and the MediaSync device resource lock stay held while the rows are
                // read and merged; the finally block releases them in reverse order, even if
                // reading throws.
                this.device.BaseDevice.BeginLockRes(AMDeviceResKey.MediaSync);
                try
                {
                    ICollection<PlayableMedia.MediaRecord> recordings = recordingDBLoadTask.RecordingDB.GetAllRecordings();
                    task.IncStep();
                    foreach (PlayableMedia.MediaRecord rec in recordings)
                    {
                        // A row is taken if it is audio or in the Recording category; an audio row
                        // of another category still passes.
                        if (rec.MediaType == ZALRELIN.Device.MediaType.Audio || rec.Category == MediaCategoryType.Recording)
                        {
                            // A row whose Id matches a held item is skipped, so the local version
                            // is used and the memo is not listed twice.
                            if (!deletedMedias.ContainsKey(rec.Id) && !incrementals.ContainsKey(rec.Id))
                            {
                                RecordingMedia recordingMedia = new RecordingMedia(this, rec);
                                recordingList.ListAdd(recordingMedia);
                                // Fresh rows are accepted at once so GetChanges does not return
                                // them and a later Save does not write them back.
                                recordingMedia.AcceptChanges();
                            }
                        }
                    }
                    task.IncStep();
                    foreach (KeyValuePair<long, RecordingMedia> item in incrementals)
                    {
                        // Held items are added back unless their ItemState is Deleted.
                        if (item.Value.ItemState != DataItemState.Deleted)
                        {
                            recordingList.ListAdd(item.Value);
                        }
                    }
                    foreach (KeyValuePair<long, RecordingMedia> item in deletedMedias)
                    {
                        if (item.Value.ItemState != DataItemState.Deleted)
                        {
                            recordingList.ListAdd(item.Value);
                        }
                    }
                    // OK and the version increase are reached only when reading and merging
                    // finish; if GetAllRecordings throws, syncState stays Loading and the
                    // exception leaves through the finally block.
                    this.syncState = SyncState.OK;
                    recordingList.IncVersion();
                }
                finally
                {
                    this.device.BaseDevice.EndLockRes(AMDeviceResKey.MediaSync);
                    this.EndRead();
                    if (Loger.Contain(LogLevel.Data))
                    {
                        Loger.WriteLine(string.Format("{0} VoiceMemosManager Load Count({1})", this.device.DeviceInfo.DisplayName, this.recordingList.Count), LogLevel.Data);
                    }

                    Loger.WriteLine("<IOS_Recording> " + this.device.DeviceInfo.DisplayName + " Count:" + this.recordingList.Count + " VoiceMemosManager End Load", LogLevel.Loading);
                }
            }
            else
            {
                this.syncState = SyncState.Error;
                Loger.WriteLine(this.device.DeviceInfo.DisplayName + " VoiceMemosManager Load Error", LogLevel.Loading);
            }

            return this.syncState == SyncState.OK;
        }

        #endregion


        #region IMobileSync 成员

        /// <summary>
        /// Same as the three-argument Save with no per-item callback.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return this.Save(callback, null, userState);
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            return GetSaveTask(allCompleted, itemCompleted, userState);
        }

        /// <summary>
        /// Opens a transaction, adds one save task for each changed item, and returns the commit
        /// task, which reports to allCompleted; with no changes the commit runs with no item tasks.
        /// </summary>
        public IAsyncTask GetSaveTask(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            this.BeginTransaction();

            foreach (RecordingMedia item in recordingList.GetChanges())
            {
                this.transaction.AddTask(item.GetSaveTask(itemCompleted, userState));
            }

            return this.Commit(allCompleted, userState);
        }

        #endregion

        #region ILock 成员

        /// <summary>
        /// Always reloads first, whatever the current state, and then runs LoadForClear in the same
        /// MultiAsyncTask, so the clear works on a list that matches the device.
        /// </summary>
        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            MultiAsyncTask task = new MultiAsyncTask(completed, userState);
            task.Add(this.GetLoadTask(null, null));
            task.Add(new AsyncTask(this.LoadForClear, null));
            task.Start();

            return task;
        }

        /// <summary>
        /// Clearing the list turns every item into a change, so the loop queues a save task for
        /// each one; the result is true only if the commit succeeds and, on OS major version 13 or
        /// later, the database clear also succeeds.
        /// </summary>
        private bool LoadForClear(AsyncTask task, object userState)
        {
            recordingList.Clear();

            this.BeginTransaction();
            foreach (RecordingMedia item in recordingList.GetChanges())
            {
                this.transaction.AddTask(item.GetSaveTask(null, null));
            }

            // Returns true when the commit succeeds. On OS major version 13 or later the database
            // clear must also succeed.
            if (task.WaitTaskDone(this.Commit(this.OnClearAll, null)))
            {
                // 清空数据库
                if (this.device.DeviceInfo.OSVersionCode.Major >= 13)
                {
                    recordingList.Clear();

                    RecordingDBLoadTask recordingDBLoadTask = new RecordingDBLoadTask(this, true);
                    // The database clear runs as a subtask of this worker with a new database load
                    // task, so its result decides this worker's return value.
                    ClearRecordingDBTask clearRecordingDBTask = new ClearRecordingDBTask(this.device.BaseDevice, recordingDBLoadTask, this.OnClearAll, null, true);
                    return task.ExecuteTask(clearRecordingDBTask);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// On success the list's changes are accepted so cleared items no longer count as pending;
        /// on failure the state becomes Error. The version goes up in both cases.
        /// </summary>
        private void OnClearAll(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Successful)
            {
                recordingList.AcceptChanges();
                this.syncState = SyncState.OK;
            }
            else
            {
                this.syncState = SyncState.Error;
            }

            recordingList.IncVersion();
        }

        #endregion


        #region IMobilePrepareSaveSync 成员

        /// <summary>
        /// Check always succeeds, Replace loads only when the state is not OK, and Clear runs
        /// ClearAll; any other purpose throws.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.Check:
                    return new DummyAsyncTask(true, completed, userState);

                case PurposeOfPrepareSave.Replace:
                    if (this.syncState == SyncState.OK)
                        return new DummyAsyncTask(true, completed, userState);

                    return this.Load(completed, userState);

                case PurposeOfPrepareSave.Clear:
                    return this.ClearAll(completed, userState);

                default:
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        #endregion

        #region IMediaCapacitability 成员

        /// <summary>
        /// Searches the recording list by Id and returns null when no item matches.
        /// </summary>
        public override PlayableMedia FindMedia(long mediaId)
        {
            return this.recordingList.Find(mediaId);
        }

        /// <summary>
        /// Comes from the list; it changes when IncVersion runs after a successful load and after
        /// each clear attempt.
        /// </summary>
        public int SyncVersion
        {
            get { return this.recordingList.SyncVersion; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return syncSupports; }
        }

        #endregion

        #region IMobileMediaManager 成员

        /// <summary>
        /// Extensions are given without a leading dot.
        /// </summary>
        private static readonly string[] supportFileExtensions = { "mp3", "m4a", "m4b", "m4r", "aac" };

        public string[] SupportFileExtensions
        {
            get
            {
                return supportFileExtensions;
            }
        }

        #endregion

        #region ICanEncodeToDevice 成员

        /// <summary>
        /// Starts as Read and Write, per instance. LoadWorker only toggles the Read bit.
        /// </summary>
        private MobileSyncSupports syncSupports = MobileSyncSupports.Read | MobileSyncSupports.Write;

        /// <summary>
        /// Builds a new parameter object on each call: M4A container, AAC audio, 44100 Hz, two
        /// channels, 128000 bits per second, m4a extension.
        /// </summary>
        public IEncodeParams EncodeParams
        {
            get
            {
                return new EPEncodeParams()
                {
                    FileFourCC = MediaUtils.MakeFourCC("M4A "),
                    SampleRate = 44100,
                    Channel = 2,
                    AudioBitrate = 128000,
                    AudioEncoder = MediaUtils.MakeFourCC("AAC "),
                    FormatExt = "m4a",
                };
            }
        }

        #endregion

        /// <summary>
        /// Same list object as the IRecordingManager.Recordings property.
        /// </summary>
        public RecordingList Voicememos
        {
            get { return recordingList; }
        }

        IRecordingList IRecordingManager.Recordings
        {
            get { return this.recordingList; }
        }


        /// <summary>
        /// Overrides the base batch size with 20.
        /// </summary>
        public override int BatchCount
        {
            get
            {
                return 20;
            }
        }
    }

    /// <summary>
    /// A DataItemList of RecordingMedia that also serves as IRecordingList; owner is given to every
    /// item it creates.
    /// </summary>
    internal class RecordingList : DataItemList<RecordingMedia, IRecordingMedia>, IRecordingList
    {
        private RecordingManager owner;

        public RecordingList(RecordingManager owner)
        {
            this.owner = owner;
        }

        #region IRecordingList

        IRecordingMedia IRecordingList.Find(object id)
        {
            // The id is unboxed straight to long, so a boxed int or any other type throws
            // InvalidCastException instead of returning null.
            return this.Find((long)id);
        }

        public RecordingMedia Find(long id)
        {
            // Linear scan that returns the first item with a matching Id, or null.
            foreach (RecordingMedia item in this)
            {
                if (item.Id == id)
                    return item;
            }
            return null;
        }

        public IRecordingMedia Find(string path)
        {
            foreach (IRecordingMedia item in this)
            {
                // String.Compare is culture-sensitive and case-sensitive here; the first equal
                // path wins, and two null paths compare as equal.
                if (String.Compare(item.Path, path) == 0)
                    return item;
            }
            return null;
        }

        public IRecordingMedia Add(string fileName)
        {
            return this.Add(fileName, MediaCategoryType.Recording);
        }

        public IRecordingMedia Add(string destFileName, MediaCategoryType category)
        {
            #region IFileMediaList 成员
            // The new item belongs to this list's owner and is added through the base list's Add.
            RecordingMedia mediaObject = new RecordingMedia(owner, destFileName, category);
            this.Add(mediaObject);
            return mediaObject;
            #endregion
        }

        public IRecordingMedia Add(DateTime time, double duration, string filepath, string title, string devfilename)
        {
            return this.Add(filepath, MediaCategoryType.Recording);
        }
        #endregion

        #region IMobileItemSync 成员

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            throw new NotImplementedException();
        }

        #endregion


        /// <summary>
        /// The manager passed to the constructor.
        /// </summary>
        public RecordingManager Owner
        {
            get { return owner; }
        }

    }

    /// <summary>
    /// 实际类型的媒体对象
    /// </summary>
    internal class RecordingMedia : PlayableMedia, IRecordingMedia
    {
        // 文件夹id
        private int folderId;
        /// <summary>
        /// 构造新的实例
        /// </summary>
        /// <param name="owner">拥有者管理器</param>
        /// <param name="fileName">视频对象的文件名</param>
        /// <param name="category">视频对象的文件分类</param>
        public RecordingMedia(RecordingManager owner, string fileName, MediaCategoryType category)
            : base(owner, fileName, category)
        {
            // Both constructors start folderId at 0; after that only the FolderId setter changes
            // it.
            folderId = 0;
        }

        /// <summary>
        /// 构造基于指定数据的实例
        /// </summary>
        /// <param name="owner">拥有者管理器</param>
        /// <param name="mediaInfo">所依据的数据</param>
        public RecordingMedia(RecordingManager owner, PlayableMedia.MediaRecord mediaInfo)
            : base(owner, mediaInfo)
        {
            folderId = 0;
        }

        public int FolderId
        {
            get
            {
                return folderId;
            }
            set
            {
                folderId = value;
            }
        }

        /// <summary>
        /// Exposes the long Id as a boxed object for the interface; RecordingList's interface Find
        /// expects a long of this kind.
        /// </summary>
        object IRecordingMedia.Id
        {
            get { return this.Id; }
        }

        public new RecordingManager Owner
        {
            get
            {
                // The cast holds because both constructors only accept a RecordingManager as
                // owner.
                return (RecordingManager)base.Owner;
            }
        }
    }
}
