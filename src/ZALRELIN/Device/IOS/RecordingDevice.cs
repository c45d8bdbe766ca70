/*
 * Keeps the voice recordings of iOS devices at major version 15 or later in an in-memory list and
 * writes changes back through a transaction. RecordingManageriOS15 owns a Transaction and a
 * RecordingiOS15ItemList. The list loads by running a database load task that supplies a database
 * path, then reads every record from it into items. Saves from items and from the list are queued
 * on the transaction as delayed tasks. When the transaction commits, OnCommiting bundles all
 * pending RecordingSyncTask instances into one SaveRecordingTask. For devices below version 15,
 * ClearAll is passed to an older RecordingManager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Syromex.Multimedia;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Conversion;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Medias;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    #region IOS15之后的录音处理

    /// <summary>
    /// Recording manager whose shared state is the transaction and the list's SyncState and
    /// SyncVersion; item saves, list saves and ClearAll all add their tasks to the one transaction
    /// held here.
    /// </summary>
    internal class RecordingManageriOS15 : IRecordingManager, IMediaCapacitability
    {

        private IOSDevice device;
        private RecordingiOS15ItemList recordingList;
        private readonly Transaction transaction;
        /// <summary>
        /// Reset to false by the constructor and by PrepareSave for Backup and Restore.
        /// </summary>
        public bool bClean = false;
        /// <summary>
        /// Created eagerly in the constructor and used only by ClearAll when the device's major
        /// version is below 15.
        /// </summary>
        RecordingManager oldRecordingManager;

        public RecordingManageriOS15(IOSDevice device)
        {
            this.device = device;
            recordingList = new RecordingiOS15ItemList(this);
            transaction = new Transaction();
            // Subscribing here sends every commit of this transaction through OnCommiting, which
            // turns the queued recording tasks into a single save.
            transaction.Commiting += OnCommiting;
            bClean = false;

            oldRecordingManager = new RecordingManager(this.device);
        }

        /// <summary>
        /// The finalizer passes false, so it never rolls back, because the transaction is a managed
        /// object that may already be finalized by then.
        /// </summary>
        ~RecordingManageriOS15()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose rolls back, which drops tasks that were queued but not
        /// committed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                transaction.Rollback();
            }
        }

        /// <summary>
        /// A Dirtied list is not Synchronized, so the next ClearAll with needLoad reloads first,
        /// and PrepareSave for Backup or Restore runs a real load instead of returning a dummy
        /// task.
        /// </summary>
        public void MarkDirted()
        {
            recordingList.SyncState = SyncState.Dirtied;
        }

        /// <summary>
        /// Always reports true; a failure inside Begin can only surface as an exception.
        /// </summary>
        public bool BeginTransaction()
        {
            transaction.Begin();
            return true;
        }

        public void Rollback()
        {
            transaction.Rollback();
        }

        /// <summary>
        /// Uses a batch count of -1 and no callback, matching the value BatchCount reports.
        /// </summary>
        public IAsyncTask Commit()
        {
            return Commit(-1, null, null);
        }

        public IAsyncTask Commit(int batchCount, SyncCompletedHandler callback, Object userState)
        {
            return transaction.Commit(batchCount, callback, userState);
        }

        internal void AddTask(AsyncTask task)
        {
            transaction.AddTask(task);
        }

        /// <summary>
        /// The task waits for the next commit; item and list saves use this path so their writes
        /// happen inside the commit's single save task.
        /// </summary>
        internal void AddTaskDelayCommit(AsyncTask task)
        {
            transaction.AddTaskDelayCommit(task);
        }

        public IAsyncTask WaitCommit(SyncCompletedHandler callback, Object userState)
        {
            return transaction.WaitCommit(callback, userState);
        }

        /// <summary>
        /// Commit handler: with no pending tasks it returns true, so an empty commit succeeds
        /// without touching the database; otherwise DoCommit does the work.
        /// </summary>
        private bool OnCommiting(AsyncTask task, object userState)
        {
            if (transaction.CommitingTaskCount <= 0) return true;

            return DoCommit(task, null);
        }

        /// <summary>
        /// Collects every pending RecordingSyncTask and hands them to one SaveRecordingTask, run as
        /// a child of the commit task with weight 1, so the commit's result is that task's result;
        /// userState is ignored.
        /// </summary>
        private bool DoCommit(AsyncTask task, object userState)
        {
            var tasks = transaction.GetCommitingTasks<RecordingSyncTask>();

            var hijack = new SaveRecordingTask(this, null, null);
            hijack.AddTasks(tasks);

            return task.ExecuteTask(hijack, 1d);
        }

        /// <summary>
        /// On version 15 or later this builds a multi-task: an optional load, added only when
        /// needLoad is true and the list is not Synchronized, followed by ClearWorker. The task is
        /// started before it is returned. For example, PrepareSave for Transfer passes needLoad
        /// false, so only ClearWorker runs even on an unsynchronized list.
        /// </summary>
        public IAsyncTask ClearAll(bool needLoad, SyncCompletedHandler completed, Object userState)
        {
            if (this.device.BaseDevice.Info.ProductVersion.Major >= 15)
            {
                var task = new MultiAsyncTask(completed, userState);
                if (needLoad && recordingList.SyncState != SyncState.Synchronized)
                {
                    task.Add(recordingList.GetLoadTask(null, null));
                }

                task.Add(new AsyncTask(ClearWorker, null));

                task.Start();
                return task;
            }
            else
            {
                return oldRecordingManager.ClearAll(completed, userState);
            }
            
        }

        public IAsyncTask ClearAll(SyncCompletedHandler completed, Object userState)
        {
            return ClearAll(true, completed, userState);
        }

        /// <summary>
        /// Does nothing and succeeds when the list is Synchronized and already empty. Otherwise it
        /// clears the in-memory list, queues a database clear, commits, and blocks this worker
        /// until the commit finishes; OnClearAll then sets the list state.
        /// </summary>
        private bool ClearWorker(AsyncTask task, object userState)
        {

            bool res = false;
            if (recordingList.SyncState == SyncState.Synchronized && recordingList.Count == 0)
            {
                res = true;
            }
            else
            {
                // The transaction is begun before the clear task is added, so that task belongs to
                // the transaction this Commit runs.
                BeginTransaction();
                recordingList.Clear();
                transaction.AddTask(new ClearAllRecordingTask(this, null, null));
                res = task.WaitTaskDone(Commit(-1, OnClearAll, null));
            }

            return res;
        }

        /// <summary>
        /// On success the cleared list becomes the accepted baseline and its version is raised, so
        /// callers holding an older SyncVersion see a change. On failure the Failed state makes the
        /// next ClearAll with needLoad, or the next backup preparation, reload.
        /// </summary>
        private void OnClearAll(Object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Succeed)
            {
                recordingList.AcceptChanges();
                recordingList.IncVersion();
                recordingList.SyncState = SyncState.Synchronized;
            }
            else
            {
                recordingList.SyncState = SyncState.Failed;
            }
        }

        /// <summary>
        /// Returns null for Initialize, meaning no check; any other purpose gets a backup
        /// check-load task that has already been started.
        /// </summary>
        public IAsyncTask CheckLoad(PurposeOfPrepareLoad purpose, SyncCompletedHandler completed, Object userState)
        {
                if (purpose != PurposeOfPrepareLoad.Initialize)
                {
                    IOSBackupCheckLoadTask checkTask = new IOSBackupCheckLoadTask(device, completed, userState);
                    checkTask.Start();
                    return checkTask;
                }
                else
                {
                    return null;
                }
        }

        /// <summary>
        /// For Backup and Restore, a list that is already Synchronized is reused through an
        /// already-successful dummy task; otherwise a full load starts. Transfer clears everything
        /// without loading first. Any other purpose throws ArgumentOutOfRangeException.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, Object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.Backup:
                case PurposeOfPrepareSave.Restore:
                    {
                        bClean = false;
                        if (recordingList.SyncState == SyncState.Synchronized)
                        {
                            return new DummyAsyncTask(true, completed, userState);
                        }
                        return recordingList.Load(completed, userState);
                    }
                case PurposeOfPrepareSave.Transfer:
                    {
                        return ClearAll(false, completed, userState);
                    }
            }

            throw new ArgumentOutOfRangeException("Purpose");
        }

        /// <summary>
        /// Returns null for MigrateFromArchivedBackup and for devices below version 15. Otherwise
        /// it starts a restore check task whose isBackup flag is true for every purpose except
        /// Transfer.
        /// </summary>
        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, Object userState)
        {
            if (purpose == PurposeOfPrepareSave.MigrateFromArchivedBackup)
            {
                return null;
            }

            if (device.BaseDevice.Info.ProductVersion.Major >= 15)
            {
                bool isBackup = purpose != PurposeOfPrepareSave.Transfer;
                IOSRestoreCheckSaveTask checkTask = new IOSRestoreCheckSaveTask(device, isBackup, completed, userState);
                checkTask.Start();
                return checkTask;
            }
            else
            {
                return null;
            }
        }

        #region IRecordingManager members

        /// <summary>
        /// The explicit interface member and the public Recordings property return the same list
        /// instance.
        /// </summary>
        IRecordingList IRecordingManager.Recordings
        {
            get { return recordingList; }
        }

        public RecordingiOS15ItemList Recordings
        {
            get { return recordingList; }
        }

        public IOSDevice Device
        {
            get { return device; }
        }

        public IAsyncTask Hangup(SyncCompletedHandler completed)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region IMobileReadSync Members

        /// <summary>
        /// itemCompleted is not passed on; the call goes to the two-argument Save.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, Object userState)
        {
            return Save(allCompleted, userState);
        }

        /// <summary>
        /// The list's changes are accepted only when the sync succeeded; on failure they stay
        /// pending.
        /// </summary>
        private void OnSave(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Succeed)
            {
                this.Recordings.AcceptChanges();
            }
        }

        public IAsyncTask Load(SyncCompletedHandler completed, Object userState)
        {
            return recordingList.Load(completed, userState);
        }

        #endregion

        #region IMobileWriteSync Members

        //返回null表示失败
        public IAsyncTask Save(SyncCompletedHandler completed, Object userState)
        {
            return null;
        }

        #endregion

        #region IMobileListSync Members

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Individual; }
        }

        /// <summary>
        /// The add and remove accessors discard handlers, so subscribers never receive call-in
        /// notifications.
        /// </summary>
        public new event CallInEventHandler CallInNotification
        {
            add { }
            remove { }
        }

        public CallCapacitabilities Capacitabilities
        {
            get { return CallCapacitabilities.SplitTransaction; }
        }

#pragma warning disable 109
        public new bool InTransaction
        {
            get
            {
                return transaction.InTransaction;
            }
        }


        /// <summary>
        /// Fixed at -1, the same batch count that Commit() passes to the transaction.
        /// </summary>
        public new int BatchCount
        {
            get { return -1; }
        }

        public MobileResLoadWays LoadWays
        {
            get { return MobileResLoadWays.Total | MobileResLoadWays.Player | MobileResLoadWays.FromMobile; }
        }

        public SyncState SyncState
        {
            get { return recordingList.SyncState; }
        }

        /// <summary>
        /// Read from the list, whose version is raised after each successful ClearAll.
        /// </summary>
        public int SyncVersion
        {
            get { return recordingList.SyncVersion; }
        }
        static readonly MobileSyncSupports syncSupports = MobileSyncSupports.Commit | MobileSyncSupports.Transaction;
        public MobileSyncSupports SyncSupports
        {
            get { return syncSupports; }
        }

#pragma warning restore 109

        public String[] SupportFileExtensions
        {
            get { return supportFileExtensions; }
        }

        /// <summary>
        /// Extensions are listed without a leading dot.
        /// </summary>
        static readonly string[] supportFileExtensions = new string[] { "mp3", "m4a", "m4b", "m4r", "aac" };
        #endregion

        #region 录制信息获取

        /// <summary>
        /// Each get builds a new EPEncodeParams: M4A container, AAC encoder, 44100 Hz, 2 channels,
        /// 128000 bps, extension m4a. Callers can change the returned object without affecting
        /// other callers.
        /// </summary>
        public IEncodeParams EncodeParams
        {
            get
            {
                EPEncodeParams ep = new EPEncodeParams();
                ep.FileFourCC = MediaUtils.MakeFourCC("M4A ");
                ep.SampleRate = 44100;
                ep.Channel = 2;
                ep.AudioBitrate = 128000;
                ep.AudioEncoder = MediaUtils.MakeFourCC("AAC ");
                ep.FormatExt = "m4a";

                return ep;
            }
        }

        MediaCapacitability IMediaCapacitability.Capacitabilities
        {
            get { return MediaCapacitability.Recording; }
        }

        #endregion
    }

    /// <summary>
    /// One recording, backed by a BaseIOSRecordingRecord. Its file name comes from the path, and
    /// its local file sits inside the device's backup folder.
    /// </summary>
    internal class RecordingiOS15Item : BaseRecordingItem<BaseIOSRecordingRecord>, IRecordingMedia
    {

        public RecordingiOS15Item(RecordingiOS15ItemList owner, BaseIOSRecordingRecord record)
            : base(record)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Takes name from the last segment of filepath. Title falls back to the file name without
        /// extension when title is null or empty. For example, "Recordings/Memo.m4a" with an empty
        /// title gives name "Memo.m4a" and title "Memo".
        /// </summary>
        public RecordingiOS15Item(RecordingiOS15ItemList owner, int id, DateTime time, double duration, string filepath, string title, string devfilename)
        {
            this.owner = owner;

            name = UnixPath.GetFileName(filepath);

            Record.AddedTime = time;
            Record.Id = id;
            Record.Duration = duration;
            string ext = UnixPath.GetExtensionWithoutDot(filepath);
            Record.Path = filepath;
            if (String.IsNullOrEmpty(title))
            {
                Record.Title = UnixPath.GetFileNameWithoutExtension(filepath);
            }
            else
            {
                Record.Title = title;
            }
        }

        private string name;

        /// <summary>
        /// Prefers the name taken from the path; otherwise the base class supplies the file name.
        /// </summary>
        public override string FileName
        {
            get
            {
                if (!string.IsNullOrEmpty(name))
                {
                    return name;
                }

                return base.FileName;
            }
        }

        /// <summary>
        /// Extension of the stored name, without the dot; for example, "Memo.m4a" gives "m4a".
        /// </summary>
        public override string Extension
        {
            get
            {
                if (!string.IsNullOrEmpty(name))
                {
                    return PathUtils.GetExtensionWithoutDot(name);
                }
                return base.Extension;
            }
        }

        #region IFileMedia member
        /// <summary>
        /// Returns null when no local path can be built. Otherwise it creates a task that writes
        /// source into the local file. The record path is set and a delayed save is queued as soon
        /// as that task is created.
        /// </summary>
        public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, Object userState)
        {
            if (string.IsNullOrEmpty(LocalPath))
            {
                return null;
            }

            AsyncTask task = new FileMediaHelper(LocalPath).Put(source, completed, userState);
            Record.Path = localPath;
            Save(null, null);
            return task;
        }

        /// <summary>
        /// A null storage yields null; otherwise the local file is read into storage.
        /// </summary>
        public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, Object userState)
        {

            if (storage != null)
            {
                return new FileMediaHelper(LocalPath).Get(storage, completed, userState);
            }
            else
            {
                return null;
            }

        }
        #endregion

        #region IMobileItemSync Member
        /// <summary>
        /// Changes are accepted as soon as the save task is created. The task itself is queued
        /// delayed on the manager's transaction, so the device write happens at the next commit.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, Object userState)
        {
            var task = GetSaveTask(completed, userState);
            AcceptChanges();

            owner.Owner.AddTaskDelayCommit(task);

            return task;
        }

        internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, Object userState)
        {
            return new SaveRecordingsItemTask(this, completed, userState);
        }
        #endregion 

        #region IAssignable members
        /// <summary>
        /// Copies fields from any IRecordingMedia, with Id cast to long; sources of any other type
        /// leave the record unchanged.
        /// </summary>
        public void Assign(object source)
        {
            IRecordingMedia recording = source as IRecordingMedia;
            if (recording != null)
            {
                Record.AddedTime = recording.AddedTime;
                Record.Duration = recording.Duration;
                Record.Title = recording.Title;
                Record.Path = recording.Path;                
                Record.Id = (long)recording.Id;
                Record.FolderId = recording.FolderId;
            }
        }
        #endregion


        #region private methods
        /// <summary>
        /// Called after a database load so the record path points at the local backup copy and not
        /// at the path stored in the database.
        /// </summary>
        public void UpdatePath()
        {
            Record.Path = LocalPath;
        }
        #endregion

        #region IRecordingMedia Members

        public RecordingiOS15ItemList Owner
        {
            get { return owner; }
        }

        /// <summary>
        /// Computed once and cached until reassigned. It combines the default iOS backup folder,
        /// the device UDID, and the device's backup file path for the id of "MediaDomain" plus
        /// "Library/Recordings/&lt;name&gt;". If name is empty it is first taken from Path; for
        /// example, a Path ending in "Memo.m4a" gives "Library/Recordings/Memo.m4a".
        /// </summary>
        public string LocalPath
        {
            get
            {
                if (string.IsNullOrEmpty(localPath))
                {
                    string backPath = PathUtils.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder, owner.Owner.Device.BaseDevice.UDID);
                    if (string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(Path))
                    {
                        name = UnixPath.GetFileName(Path);
                    }

                    localPath = UnixPath.Combine(backPath, owner.Owner.Device.BaseDevice.GetBackupFilePath(BackupService.GetBackupFileId("MediaDomain", "Library/Recordings/" + UnixPath.GetFileName(name))));
                }
                return localPath;
            }
            set
            {
                localPath = value;
            }
        }

        #endregion
        string localPath;
        readonly RecordingiOS15ItemList owner;
    }

    /// <summary>
    /// List of recording items owned by one manager. It fills itself from the recordings database
    /// and turns changed items into save tasks.
    /// </summary>
    internal class RecordingiOS15ItemList : DataItemList<RecordingiOS15Item, IRecordingMedia>, IRecordingList
    {

        public RecordingiOS15ItemList(RecordingManageriOS15 owner)
        {
            this.owner = owner;
        }

        #region IRecordingList members
        /// <summary>
        /// Each id is a random non-negative int drawn from a Random seeded with a new GUID's hash
        /// code.
        /// </summary>
        public IRecordingMedia Add(DateTime time, double duration, string filepath, string title, string devfilename)
        {
            Random r = new Random(Guid.NewGuid().GetHashCode());
            int id = r.Next();
            RecordingiOS15Item item = new RecordingiOS15Item(this, id, time, duration, filepath, title, devfilename);
            Add(item);

            return item;
        }
        /// <summary>
        /// Uses the current time and the path's file name as both title and device file name.
        /// </summary>
        public IRecordingMedia Add(string fileName)
        {
            Random r = new Random(Guid.NewGuid().GetHashCode());
            int id = r.Next();


            RecordingiOS15Item item = new RecordingiOS15Item(this, id, DateTime.Now, 114 * 100, fileName, UnixPath.GetFileName(fileName), UnixPath.GetFileName(fileName));
            Add(item);
            return item;
        }

        /// <summary>
        /// Linear scan that returns the first item whose Id is equal under Object.Equals, or null
        /// when no item matches.
        /// </summary>
        public IRecordingMedia Find(Object id)
        {
            foreach (IRecordingMedia recording in this)
            {
                if (Object.Equals(recording.Id, id))
                {
                    return recording;
                }
            }

            return null;
        }
        #endregion

        #region IMobileListSync members
        /// <summary>
        /// Starts a full load from the device and returns the running task.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler completed, Object userState)
        {
            var task = GetLoadTask(SyncLoadKind.Total, MobileResLoadWay.FromMobile, completed, userState);
            task.Start();
            return task;
        }
        #endregion

        #region IMobileResLoadWay members
        public IAsyncTask Load(MobileResLoadWay loadWay, SyncCompletedHandler completed, Object userState)
        {
            var task = GetLoadTask(SyncLoadKind.Total, loadWay, completed, userState);
            task.Start();
            return task;
        }
        #endregion

        internal AsyncTask GetLoadTask(SyncCompletedHandler completed, Object userState)
        {
            return GetLoadTask(SyncLoadKind.Total, MobileResLoadWay.FromMobile, completed, userState);
        }

        /// <summary>
        /// Wraps LoadRecording in a task named "LoadRecordingiOS15"; the caller must start it, or
        /// add it to a multi-task as ClearAll does.
        /// </summary>
        internal AsyncTask GetLoadTask(SyncLoadKind loadKind, MobileResLoadWay loadWay, SyncCompletedHandler completed, Object userState)
        {
            return AsyncTask.NewTask("LoadRecordingiOS15", LoadRecording, loadKind, loadWay, completed, userState);
        }

        /// <summary>
        /// Marks the list Synchronizing, then under SyncRoot clears it and runs the database load
        /// task with the remaining weight to get the database path. It reads the records while
        /// holding the device's recordings resource lock and ends as Synchronized or Failed.
        /// </summary>
        private bool LoadRecording(AsyncTask task, SyncLoadKind loadKind, MobileResLoadWay loadWay)
        {
            Loger.Info("<IOS_Recording> LoadRecording ");
            SyncState = SyncState.Synchronizing;

            bool res = true;
            if (res)
            {
                lock (SyncRoot)
                {
                    var device = owner.Device.BaseDevice;

                    // The list is cleared before the fetch, so a failed load leaves it empty with
                    // state Failed.
                    ListClear();

                    var dbloadTask = new RecordingiOS15DBLoadTask(owner, true, null, null);
                    res = task.ExecuteTask(dbloadTask, task.RemainWeight);

                    if (res)
                    {
                        device.BeginLockRes(AMDeviceResKey.MobileRecodings);
                        try
                        {

                            res = LoadDB(dbloadTask.RecordingDBPath, loadWay);
                        }
                        finally
                        {
                            // Inside finally, so the resource lock is released even if reading the
                            // database throws.
                            device.EndLockRes(AMDeviceResKey.MobileRecodings);
                        }
                    }
                }
            }

            if (res)
            {
                Loger.Info("<IOS_Recording> OnLoad Count:" + this.Count.ToString());
                SyncState = SyncState.Synchronized;
            }
            else
            {
                SyncState = SyncState.Failed;
            }

            return res;
        }


        /// <summary>
        /// A missing or zero-length database file counts as having no recordings and still returns
        /// true. Otherwise each record becomes an item pointing at its local backup path. Each item
        /// is added through ListAdd and then accepted, so freshly loaded items are not treated as
        /// changes.
        /// </summary>
        private bool LoadDB(string recordingDBPath, MobileResLoadWay loadWay)
        {
            FileInfo dbFileInfo = new FileInfo(recordingDBPath);
            if (dbFileInfo.Exists && dbFileInfo.Length > 0)
            {
                using (IOSRecordingDB db = new IOSRecordingDB(recordingDBPath, owner.Device.BaseDevice.Info.ProductVersion))
                {
                    string path = UnixPath.GetDirectoryName(recordingDBPath);
                    var newRecords = db.GetAllRecordings();
                    foreach (BaseIOSRecordingRecord newRecord in newRecords)
                    {
                        var newNoteItem = new RecordingiOS15Item(this, newRecord);
                        newNoteItem.UpdatePath();
                        ListAdd(newNoteItem);
                        newNoteItem.AcceptChanges();
                    }
                }
            }
            return true;
        }

        #region IMobileWriteSync Members

        //返回null表示失败
        public IAsyncTask Save(SyncCompletedHandler callback, Object userStat)
        {
            return Save(callback, null, userStat);
        }

        /// <summary>
        /// The task is queued delayed on the manager's transaction and runs when that transaction
        /// commits.
        /// </summary>
        public new IAsyncTask Save(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, Object userState)
        {
            var task = GetSaveTask(completed, itemCallback, userState);
            owner.AddTaskDelayCommit(task);

            return task;
        }

        /// <summary>
        /// Creates one child save task per changed item, all grouped under a multi-task that
        /// reports to completed.
        /// </summary>
        public new AsyncTask GetSaveTask(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, Object userState)
        {
            MultiAsyncTask task = new MultiAsyncTask(completed, userState);
            foreach (RecordingiOS15Item item in GetChanges())
            {
                task.Add(item.GetSaveTask(itemCallback, userState));
            }
            return task;
        }
        public IAsyncTask Save(SyncItemCompletedHandler completed, Object userState)
        {
            return Save(null, completed, null);
        }
        #endregion

        #region IMobileListSync Members

        /// <summary>
        /// The list reports Snapshot while its manager reports Individual.
        /// </summary>
        public MobileSyncMethods SupportSyncMethods
        {
            get
            {
                return MobileSyncMethods.Snapshot;
            }
        }

        public SyncState SyncState
        {
            get
            {
                return syncState;
            }
            set
            {
                syncState = value;
            }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Commit | MobileSyncSupports.Transaction; }
        }

        #endregion
        public RecordingManageriOS15 Owner
        {
            get { return owner; }
        }
        RecordingManageriOS15 owner;
        /// <summary>
        /// Starts Unsynchronized, so the first ClearAll with needLoad, or the first backup
        /// preparation, loads from the device.
        /// </summary>
        SyncState syncState = SyncState.Unsynchronized;
    }

    /// <summary>
    /// Backup handler built from two static maps: the first maps a backup file id to the local
    /// relative path of the recordings database, the second maps the device's recordings directory
    /// to Media. It completes in NeedFiles mode.
    /// </summary>
    internal class RecordingBackupHandler : BackupHandler
    {
        public RecordingBackupHandler(AMDevice device)
            : base(dbfiles, dbincludedirs, BackupHandler.CompleteWhith.NeedFiles)
        {
            this.device = device;
        }
        AMDevice device;
        static Dictionary<string, string> dbfiles = new Dictionary<string, string>()
        {
            {"b39e461eaa52a8cc6117e343be5f7abc6bd9fca4", @"Media/CloudRecordings.db"},
        };
        static Dictionary<string, string> dbincludedirs = new Dictionary<string, string>()
        {
            {@"/var/mobile/Library/Recordings/", @"Media"},
        };
    }

    /// <summary>
    /// Base for tasks that act on the recordings database through Prepare; on commit, DoCommit
    /// gathers every pending task of this type.
    /// </summary>
    internal abstract class RecordingSyncTask : SyncItemAsyncTask, ITransactionAsyncTask
    {
        public RecordingSyncTask(IDataItem item, SyncItemCompletedHandler itemCompleted, Object userState)
            : base(null, null, null, userState, itemCompleted, item)
        {
        }
        public abstract bool Prepare(IIOSRecordingDB db);

        /// <summary>
        /// True only for the New action on an item that is a NoteItem.
        /// </summary>
        public bool WithCount
        {
            get { return Action == SyncItemAction.New && DataItem is NoteItem; }
        }
    }

    /// <summary>
    /// Task with no data item that empties the whole recordings database.
    /// </summary>
    internal class ClearAllRecordingTask : RecordingSyncTask
    {
        RecordingManageriOS15 owner;
        public ClearAllRecordingTask(RecordingManageriOS15 owner, SyncItemCompletedHandler itemCompleted, Object userState)
            : base(null, itemCompleted, userState)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Stores the database clear result in IsSuccess and returns it.
        /// </summary>
        public override bool Prepare(IIOSRecordingDB db)
        {
            IsSuccess = db.ClearAll();
            return IsSuccess;
        }
    }
    #endregion
}
