/*
 * Manages the device's home and lock screen wallpapers through three cooperating types: a settings
 * manager that owns a transaction, a list that loads records from a wallpaper database fetched
 * from the device, and wallpaper items that each create their own save task. Loading first runs a
 * database fetch task, then reads the records into the list while a device resource lock is held,
 * and finally bumps the version. Saving does not run at once: per-item tasks are queued on the
 * transaction with delayed commit. On commit, the Commiting handler gathers the queued wallpaper
 * sync tasks into one combined save. Clearing loads the list if asked, then empties it and commits
 * a clear-all task inside a transaction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device.IOS.Protocols;


namespace ZALRELIN.Device.IOS
{
    internal class WallpaperSettingManager : IWallpaperSetting
    {
        private IOSDevice device;
        private Transaction transaction;
        private WallpaperList wallpapers;
        /// <summary>
        /// Written by the list loader from the database it has just opened, and exposed unchanged
        /// through DBSize.
        /// </summary>
        private long dbSize;

        #region  internal

        internal WallpaperSettingManager(IOSDevice device)
        {
            this.device = device;
            wallpapers = new WallpaperList(this);
            transaction = new Transaction();
            // The Commiting event is the only route by which queued wallpaper sync tasks reach
            // DoCommit and are turned into a database save.
            transaction.Commiting += OnCommiting;
        }

        internal void AddTask(AsyncTask task)
        {
            transaction.AddTask(task);
        }

        internal void AddTaskDelayCommit(AsyncTask task)
        {
            transaction.AddTaskDelayCommit(task);
        }

        #endregion

        /// <summary>
        /// Only the list's sync state changes; the items and the version are left untouched.
        /// </summary>
        public void MarkDirted()
        {
            wallpapers.SyncState = SyncState.Dirted;
        }

        #region IWallpaperSetting 成员

        public IOSDevice Device
        {
            get { return device; }
        }

        public bool InTransaction
        {
            get { return transaction.InTransaction; }
        }

        public bool BeginTransaction()
        {
            transaction.Begin();
            return true;
        }

        public void Rollback()
        {
            transaction.Rollback();
        }

        public IAsyncTask Commit()
        {
            // Passes a batch count of -1 and no callback, matching the -1 that BatchCount reports.
            return Commit(-1, null, null);
        }

        public IAsyncTask Commit(int batchCount, SyncCompletedHandler callback, object userState)
        {
            return this.transaction.Commit(batchCount, callback, userState);
        }

        public int BatchCount
        {
            get { return -1; }
        }

        public IAsyncTask WaitCommit(SyncCompletedHandler callback, object userState)
        {
            return transaction.WaitCommit(callback, userState);
        }

        private bool OnCommiting(AsyncTask task, object userState)
        {
            // When nothing is being committed, the commit succeeds without touching the device
            // database.
            if (transaction.CommitingTaskCount <= 0)
                return true;
            return DoCommit(task, null);

        }

        private bool DoCommit(AsyncTask task, object userState)
        {
            bool ok = true;

            // Only queued tasks of the wallpaper sync task type are collected, and they are handed
            // together to a single SaveWallpaperTask that runs as a weight-1 step of the
            // committing task; with none queued, ok stays true.
            ICollection<IOS.Wallpapers.SyncWallpaperAsyncTask> tasks = transaction.GetCommitingTasks<IOS.Wallpapers.SyncWallpaperAsyncTask>();
            if (tasks.Count > 0)
            {
                ok = task.ExecuteTask(new IOS.Wallpapers.SaveWallpaperTask(this, tasks, null, null), 1);
            }
            return ok;
        }

        #endregion

        #region IMobileSync Members

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Incremental | MobileSyncMethods.AllCancel; }
        }

        public SyncState SyncState
        {
            get { return wallpapers.SyncState; }
            set { wallpapers.SyncState = value; }
        }

        public int SyncVersion
        {
            get { return wallpapers.SyncVersion; }
        }

        public IWallpaperList Items
        {
            get { return wallpapers; }
        }

        #region IMobileReadSync Members

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            return wallpapers.Load(callback, userState);
        }

        #endregion

        #region IMobileWriteSync Members

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Write | MobileSyncSupports.Read; }
        }

        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return wallpapers.Save(callback, userState);
        }


        public IAsyncTask ClearAll(bool needLoad, SyncCompletedHandler completed, object userState)
        {
            MultiAsyncTask task = new MultiAsyncTask(completed, userState);
            // The load is added only when requested and the list isn't already loaded, and it is
            // added ahead of ClearWorker, which relies on SyncState and Count.
            if (needLoad && wallpapers.SyncState != SyncState.Loaded)
            {
                task.Add(wallpapers.GetLoadTask(null, null));
            }
            task.Add(new AsyncTask(ClearWorker, null));
            task.Start();
            return task;
        }
        

        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            return ClearAll(true, completed, userState);
        }

        private bool ClearWorker(AsyncTask task, object userState)
        {
            bool ok = false;
            // A list that is loaded and already empty has nothing to clear, so this reports
            // success without opening a transaction.
            if (wallpapers.SyncState == SyncState.Loaded && wallpapers.Count == 0)
            {
                ok = true;
            }
            else
            {
                // Empties the local list, queues a clear-all task and commits it, blocking this
                // worker until the commit finishes; the worker's result is the commit's result.
                this.BeginTransaction();
                
                wallpapers.Clear();
                this.transaction.AddTask(new IOS.Wallpapers.ClearAllWallpaperTask(this, null, null));
                ok = task.WaitTaskDone(this.Commit(-1,
                    new SyncCompletedHandler(OnClearAll), null));
            }
            return ok;
        }

        private void OnClearAll(object sender, SyncCompletedEventArgs e)
        {
            // On success the local removals are accepted and the version is bumped, so the list
            // reads as loaded and empty; any other result marks it LoadFail.
            if (e.Result == SyncResult.OK)
            {
                wallpapers.AcceptChanges();
                wallpapers.IncVersion();
                wallpapers.SyncState = SyncState.Loaded;
            }
            else
            {
                wallpapers.SyncState = SyncState.LoadFail;
            }
        }

        #endregion

        #endregion

        #region IMobileResManager 成员


        public IAsyncTask CheckLoad(PurposeOfPrepareLoad purpose, SyncCompletedHandler completed, object userState)
        {
            // NeedBlankCover returns null without starting a check; every other purpose starts a
            // backup check task.
            if (purpose != PurposeOfPrepareLoad.NeedBlankCover)
            {
                IOSBackupCheckLoadTask task = new IOSBackupCheckLoadTask(device, completed, userState);
                task.Start();
                return task;
            }
            return null;
        }


        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.Add:
                case PurposeOfPrepareSave.Update:
                    // Add and Update need a loaded list: if it is already loaded, a dummy task
                    // that reports true completes at once; otherwise a load is started and
                    // returned.
                    if (this.wallpapers.SyncState == SyncState.Loaded)
                    {
                        return new DummyAsyncTask(true, completed, userState);
                    }
                    else
                    {
                        return this.wallpapers.Load(completed, userState);
                    }
                // Clear loads the list if needed and then removes everything; any other purpose,
                // such as Delete, throws.
                case PurposeOfPrepareSave.Clear:
                    return this.ClearAll(true, completed, userState);
                default:
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }




        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            // Delete returns null; every other purpose starts a restore check task.
            if (purpose != PurposeOfPrepareSave.Delete)
            {
                IOSRestoreCheckSaveTask task = new IOSRestoreCheckSaveTask(device, completed, userState);
                task.Start();
                return task;
            }
            return null;
        }


        public MobileResLoadWays LoadWays
        {
            get { return MobileResLoadWays.Operate; }
        }

        public long DBSize
        {
            get { return dbSize; }
            set { dbSize = value; }
        }

        #endregion
    }


    #region WallpaperList

    sealed internal class WallpaperList : DataItemList<Wallpaper, IWallpaper>, IWallpaperList
    {
        private WallpaperSettingManager owner;
        /// <summary>
        /// Set to Loading while OnLoadWorker runs, then to Loaded or LoadFail; the manager also
        /// writes it directly.
        /// </summary>
        private SyncState syncState;

        public WallpaperList(WallpaperSettingManager owner)
        {
            this.owner = owner;
        }

        #region IWallpaperList 成员

        IWallpaper IWallpaperList.Add(string fileName, WallpaperType type)
        {
            Wallpaper wallpaper = new Wallpaper(this.owner, fileName, type);
            // Builds the local target under LocalTempPath/<UDID>/UserDatabases/SpringBoard; for
            // example "a.jpg" of type Home gets a path from HomeBackground combined with the
            // ".jpg" extension, while a type other than Home or Lock leaves Path as the base
            // constructor set it.
            string folderName = System.IO.PathUtils.Combine(IOSConfig.LocalTempPath, (owner.Device.BaseDevice).UDID, @"UserDatabases");
            folderName = System.IO.PathUtils.Combine(folderName, @"SpringBoard");

            switch (type)
            {
                case WallpaperType.Home:
                    wallpaper.Path = PathUtils.CombineExtension(System.IO.PathUtils.Combine(folderName, @"HomeBackground"), Path.GetExtension(fileName));
                    break;
                case WallpaperType.Lock:
                    wallpaper.Path = PathUtils.CombineExtension(System.IO.PathUtils.Combine(folderName, @"LockBackground"), Path.GetExtension(fileName));
                    break;
            }

            this.Add(wallpaper);
            return wallpaper;
        }

        #endregion

        #region IMobileReadSync Members

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            AsyncTask task = GetLoadTask(callback, userState);
            task.Start();
            return task;
        }

        public AsyncTask GetLoadTask(SyncCompletedHandler callback, object userState)
        {
            return new AsyncTask(this.OnLoadWorker, true, callback, userState);
        }
        #endregion

        #region IWallpaperList Members


        public IAsyncTask Load(MobileResLoadWays loadWay, SyncCompletedHandler completed, object userState)
        {
            // The load way is ignored, and every way performs the same full load.
            return this.Load(completed, userState);
        }

        #endregion

        private bool OnLoadWorker(AsyncTask task, object userState)
        {
            syncState = SyncState.Loading;

            AMDevice device = owner.Device.BaseDevice;

            // The list is emptied before fetching, so a failed load leaves it empty rather than
            // stale.
            this.ListClear();
            IOS.Wallpapers.WallpaperDBLoadTask loadTask = new IOS.Wallpapers.WallpaperDBLoadTask(owner, SyncLoadKind.Load, null, null);
            // Runs the database fetch as a step of this task with all of its remaining weight;
            // loadTask.DBPath is the local database opened below.
            bool ok = task.ExecuteTask(loadTask, null, TaskStep.Start, task.RemainWeight);
            if (ok)
            {
                // The wallpaper resource stays locked while the database is read, and the finally
                // block releases it even if reading throws.
                device.BeginLockRes(AMDeviceResKey.WallpaperRes);
                try
                {
                    using (WallpaperDB dbOp = new WallpaperDB(loadTask.DBPath, device.Info.ProductVersion))
                    {
                        owner.DBSize = dbOp.GetDBSize();
                        IEnumerable<BaseWallpaperRecord> records = dbOp.GetItems();
                        // A null record set adds nothing, and ok stays true from the fetch, so the
                        // list still counts as loaded but empty.
                        if (records != null)
                        {
                            foreach (BaseWallpaperRecord record in records)
                            {
                                Wallpaper wallpaper = new Wallpaper(owner, record);
                                this.ListAdd(wallpaper);
                                // Each loaded item is marked unchanged, so GetChanges in
                                // GetSaveTask won't pick it up for saving.
                                wallpaper.AcceptChanges();
                            }
                            ok = true;
                        }

                    }
                }
                finally
                {
                    device.EndLockRes(AMDeviceResKey.WallpaperRes);
                }
            }
            if (ok)
            {
                syncState = SyncState.Loaded;
                this.IncVersion();
            }
            else
            {
                syncState = SyncState.LoadFail;
            }



            return ok;
        }

        #region IMobileWriteSync 成员

        public IAsyncTask Save(SyncCompletedHandler callback, object userStat)
        {
            return Save(callback, null, userStat);
        }

        public IAsyncTask Save(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, object userState)
        {
            AsyncTask task = GetSaveTask(completed, itemCallback, userState);
            // The save is not started here; it is queued on the manager's transaction and runs
            // when that transaction commits.
            this.owner.AddTaskDelayCommit(task);
            return task;
        }

        public AsyncTask GetSaveTask(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, object userState)
        {
            MultiAsyncTask task = new MultiAsyncTask(completed, userState);
            // Creates one item save task for each changed wallpaper; with no changes the returned
            // MultiAsyncTask is empty.
            foreach (var item in this.GetChanges())
            {
                task.Add(item.GetSaveTask(itemCallback, userState));
            }
            return task;
        }

        #endregion

        #region IMobileSync Members

        public SyncState SyncState
        {
            get { return syncState; }
            set { this.syncState = value; }
        }

        #endregion
    }

    #endregion

    #region Wallpaper

    sealed internal class Wallpaper : BaseWallpaper, IFileMedia
    {
        private WallpaperSettingManager owner;

        public Wallpaper(WallpaperSettingManager owner, string fileName, WallpaperType type)
            : base(fileName, type)
        {
            this.owner = owner;
        }

        public Wallpaper(WallpaperSettingManager owner, BaseWallpaperRecord record)
            : base(record)
        {
            this.owner = owner;
        }

        #region IMobileItemSync Members

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            AsyncTask task = GetSaveTask(completed, userState);
            // Queued for delayed commit in the same way as the list save, rather than started
            // directly.
            this.Owner.AddTaskDelayCommit(task);
            return task;
        }

        internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            return new IOS.Wallpapers.SaveWallpaperItemTask(this, completed, userState);
        }

        #endregion

        #region IFileMedia 成员

        public Stream Open(FileStreamAccess mode, FileOptions options)
        {
            // Both Open and Get work on the local file at Path through FileMediaHelper.
            return new FileMediaHelper(Path).Open(mode, options);
        }

        public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
        {
            return new FileMediaHelper(Path).Get(storage, completed, userState);
        }

        public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            // Size is taken from the source length before the copy starts.
            Size = source.Length;
            AsyncTask task = new FileMediaHelper(Path).PutSync(source, completed, userState);
            // When the record save completes without being cancelled, this handler blocks until
            // the file copy task has finished.
            SyncItemCompletedHandler saveCompleted = delegate(object sender, SyncItemCompletedEventArgs e)
            {
                if (!e.Cancelled)
                {
                    task.WaitDone();
                }
            };
            // The record save is queued for delayed commit, while the task returned to the caller
            // is the file copy.
            Owner.AddTaskDelayCommit(GetSaveTask(saveCompleted, null));
            return task;
        }

        #endregion

        public WallpaperSettingManager Owner
        {
            get { return owner; }
        }
    }

    #endregion
}
