/*
 * Manages one iOS device's photo library: loading it from the device, saving edited albums and
 * favorites, clearing it, and searching for similar photos. Changes go through one Transaction.
 * GetSaveTask queues a save task for each folder plus one for favorites. When the transaction
 * commits, OnTransactionCommiting splits the pending tasks into camera deletions, camera-folder
 * uploads and other uploads. Loading first waits for any running commit, then runs a database load
 * followed by a photo load, and ends in the Sync or Error state. Folder and photo ids come from
 * counters, and photo counts are cached until the next load.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Drawing;

using ZALRELIN.Device.Base.Photos;
using ZALRELIN.Device.IOS.Photos;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Conversion;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Photo library of one iOS device. Albums, favorites, pending transaction tasks, cached
    /// counts and syncSupports are kept per instance.
    /// </summary>
    class PhotoManager : IPhotoManager,
        IMobileResManager, IMobileListSync, IMobileSync, IMobileReadSync, IMobileWriteSync,
        IFavoriteManager, IMediaCapacitability, IMobileTransaction, IDisposable,
        IMobilePrepareSaveSync, IMobileResLoadWay, IMobileWayReadSync, IIOSPhotoManager
    {
        private IOSDevice device;
        private PhotoFolderList folderList;
        private FavoriteFolders favorites;

        private SyncState syncState;
        private PhotoDBRepairHelper repairHelper;

        private readonly object syncRoot = new object();
        private Transaction transaction;

        private ICollection<ThumbFormat> readThumbFormats;
        private ICollection<ThumbFormat> writeThumbFormats;

        /// <summary>
        /// These hold the highest folder and photo ids seen so far. UpdateMax... raises them and
        /// CreateNew... increments them, so a new id is always one more than any id reported or
        /// issued before it.
        /// </summary>
        private int maxfolderId;
        private int maxphotoId;
        internal MobileResLoadWay loadWay;

        /// <summary>
        /// Totals filled by CountPhoto. isCount tells whether they are current, and OnLoadWorker
        /// clears it at the start of every load.
        /// </summary>
        private int cloudNotExistCount = 0;
        private int photoCount = 0;
        private bool isCount = false;

        private static string[] supportFileExtensions = { "jpg", "jpeg", "gif", "png", "bmp", "wbmp", "tif", "tiff", "mov", "mp4", "m4v", "3gp" };
        /// <summary>
        /// Used from major version 11 on, this list adds HEIC/HEIF and raw camera formats to the
        /// older list.
        /// </summary>
        private static string[] ios11supportFileExtensions = { "jpg", "jpeg", "gif", "png", "bmp", "wbmp", "tif", "tiff", "mov", "mp4", "m4v", "3gp", "heic", "heif" ,"cr2","nef","arw"};
        /// <summary>
        /// The air-sync flag is recomputed from the device info on every load, while partial load
        /// stays set.
        /// </summary>
        private MobileSyncSupports syncSupports = MobileSyncSupports.SupportCreateAirSync | MobileSyncSupports.SupportPartialLoad;

        internal PhotoManager(IOSDevice device)
        {
            this.device = device;

            this.folderList = new PhotoFolderList(this);
            this.favorites = new FavoriteFolders(this);

            // OnTransactionCommiting performs the device-side work for the queued tasks while a
            // commit is running.
            this.transaction = new Transaction();
            transaction.Commiting += new AsyncTaskWorkCallback(OnTransactionCommiting);
            transaction.Commited += new AsyncTaskWorkCallback(OnTransactionCommited);
        }

        ~PhotoManager()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose rolls back the transaction; the finalizer path does nothing.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                transaction.Rollback();
            }
        }

        public void MarkDirted()
        {
            // With the state set to Dirty, the next PrepareSave for Switch or UserDefined reloads
            // instead of returning a completed dummy task.
            syncState = SyncState.Dirty;
        }

        #region Implements IMobileTransaction

        public bool InTransaction
        {
            get { return transaction.InTransaction; }
        }

        public int BatchCount
        {
            get { return -1; }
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

        #endregion

        public IAsyncTask Commit()
        {
            return Commit(-1, null, null);
        }

        public IAsyncTask Commit(int batchCount, SyncCompletedHandler callback, object userState)
        {
            return transaction.Commit(batchCount, callback, userState);
        }

        internal void AddTaskAndCommit(AsyncTask task)
        {
            transaction.AddTaskDelayCommit(task);
        }

        #region Load
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            return Load(MobileResLoadWay.None, callback, userState);
        }
        public IAsyncTask Load(MobileResLoadWay loadWay, SyncCompletedHandler callback, object userState)
        {
            // Public loads always use SyncLoadKind.All, and the task is started before it is
            // returned.
            return GetLoadTask(SyncLoadKind.All, loadWay, callback, userState).Start(ExpectTaskState.Running);
        }

        private AsyncTask GetLoadTask(SyncLoadKind loadKind, MobileResLoadWay loadWay, SyncCompletedHandler callback, object userState)
        {
            return AsyncTask.NewTask(string.Empty, OnLoadWorker, loadKind, loadWay, callback, userState);
        }

        private bool OnLoadWorker(AsyncTask task, SyncLoadKind loadKind, MobileResLoadWay loadWay)
        {
            // Clearing isCount makes the next read of PhotoCount or CloudNotExistCount recount
            // from the reloaded folders.
            isCount = false;
            syncState = SyncState.Loading;
            Loger.Info("<IOS_Photo> OnLoadWorker");
            bool isSuc = false;
            if (!device.BaseDevice.Info.SupportAirTraffic)
            {
                syncSupports &= ~MobileSyncSupports.SupportCreateAirSync;
            }
            else
            {
                syncSupports |= MobileSyncSupports.SupportCreateAirSync;
            }
            // Three progress steps are declared, and this method advances one of them after the
            // database load.
            task.StepCount = 3;

            this.loadWay = loadWay;

            // Blocks until any commit in progress is done, so the load never overlaps a save
            // running through the same transaction.
            task.WaitTaskDone(transaction.WaitCommitTaskDone(null, null));

            PhotoDBLoadTask dbTask = new PhotoDBLoadTask(this, loadKind, loadWay, task.StartTime, null, null);
            if (task.ExecuteTask(dbTask))
            {
                task.IncStep();

                // The photo database from the DB task is disposed after the photo load, whether
                // that load succeeds or fails.
                using (IPhotoDB photoDB = dbTask.PhotoDB)
                {
                    PhotoLoadTask loadPhotoTask = new PhotoLoadTask(this, photoDB);
                    isSuc = task.ExecuteTask(loadPhotoTask);
                }
            }
            if (isSuc)
            {
                syncState = SyncState.Sync;
                ((DataItemListInternal)folderList).IncVersion();

                // Reading PhotoCount here triggers a fresh count, because isCount was cleared at
                // the start.
                Loger.Info("<IOS_Photo> OnLoadWorker Count:" + PhotoCount.ToString());
            }
            else
            {
                Loger.WriteLine(device.DeviceInfo.DisplayName + " PhotoManage Load Error", LogLevel.Error);
                syncState = SyncState.Error;
            }

            return isSuc;
        }
        #endregion

        #region Save
        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return Save(callback,null,userState);
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            return GetSaveTask(allCompleted, itemCompleted, userState);
        }

        /// <summary>
        /// All folder save tasks and the favorites save task go into one transaction, which is
        /// committed with the same batch count of -1 that Commit() uses.
        /// </summary>
        public IAsyncTask GetSaveTask(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            BeginTransaction();
            foreach (PhotoFolder folder in folderList)
            {
                transaction.AddTask(folder.GetSaveTask(itemCompleted, userState));
            }
            transaction.AddTask(favorites.GetSaveTask(itemCompleted, userState));
            return Commit(-1, allCompleted, userState);
        }

        private bool OnTransactionCommiting(AsyncTask task, object userState)
        {
            bool isSuc = true;
            int taskCount = 0;
            DeleteCameraTask delCameraTask = null;
            // Camera deletions are wrapped in one DeleteCameraTask. taskCount adds deletions and
            // uploads, so each weight below is a share of the whole. For example, with taskCount
            // 10, three camera uploads get a weight of 0.3.
            ICollection<DeleteCameraPhotoTask> delTasks = transaction.GetCommitingTasks<DeleteCameraPhotoTask>();
            if (delTasks.Count > 0)
            {
                taskCount += delTasks.Count;
                delCameraTask = new DeleteCameraTask(device, delTasks, null, null);
            }

            ICollection<TransactionTask> uploadTasks = transaction.GetCommitingTasks<TransactionTask>();
            taskCount += uploadTasks.Count;
            if (uploadTasks.Count > 0)
            {
                // When uploads exist, the delete task is only started, not awaited, and takes no
                // share of the progress.
                if (delCameraTask != null)
                {
                    delCameraTask.Start();
                }

                /*uploadTasks里同时存在camera下的照片时会导致characterlist的步数未完成 */
                List<TransactionTask> puTasks = new List<TransactionTask>();
                List <TransactionTask> nopuTasks = new List< TransactionTask>();
                // Uploads of photos in the camera folder go to CameraSyncTask. Every other task,
                // including tasks that are not PhotoUploadTask, goes to PhotoSyncTask.
                foreach (TransactionTask uploadTask in uploadTasks)
                {
                    PhotoUploadTask photoUploadTask = uploadTask as PhotoUploadTask;
                    if (photoUploadTask != null && photoUploadTask.Photo.Folder.Category == MediaFolderCategory.Camerals)
                    {
                        puTasks.Add(uploadTask);
                    }
                    else
                    {
                        nopuTasks.Add(uploadTask);
                    }
                }

                if (puTasks.Count > 0)
                {
                    double cameraWeight = (double)puTasks.Count / (double)taskCount;
                    CameraSyncTask csTask = new CameraSyncTask(device.BaseDevice, puTasks, this, null, null);
                    isSuc = task.WaitTaskDone(csTask, cameraWeight);
                }

                if (nopuTasks.Count > 0)
                {
                    double photoWeight = (double)nopuTasks.Count / (double)taskCount;
                    PhotoSyncTask psTask = new PhotoSyncTask(device.BaseDevice, nopuTasks, this, null, null);
                    // The &= keeps a failed camera sync from being hidden by a later successful
                    // photo sync.
                    isSuc &= task.WaitTaskDone(psTask, photoWeight);
                }
            }
            else if (delCameraTask != null)
            {
                // With only deletions queued, the delete task runs to completion and takes the
                // remaining progress weight.
                isSuc = task.ExecuteTask(delCameraTask, task.AutoRemainWeight);
            }

            return isSuc;
        }


        private bool OnTransactionCommited(AsyncTask sender, object userState)
        {
            return true;
        }
        #endregion

        #region ClearAll

        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            // OnClearAll is combined ahead of the caller's handler, so the manager's state is
            // updated before the caller is notified.
            AsyncTask task = new AsyncTask(DoClear, null, new SyncCompletedHandler(OnClearAll) + completed, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// Deletes every photo in normal folders. Among normal favorites whose item exists,
        /// removable ones are deleted and editable ones are emptied; a favorite that is both gets
        /// both. A PhotoSyncTask with an empty task list then runs, and the result depends on it.
        /// </summary>
        private bool DoClear(AsyncTask task, object userState)
        {
            foreach (IPhotoFolder folder in folderList)
            {
                if (folder.Category == MediaFolderCategory.Normal)
                {
                    // Iterating backwards keeps the remaining indexes valid if Delete removes the
                    // item from the list.
                    for (int i = folder.Items.Count - 1; i >= 0; i--)
                    {
                        folder.Items[i].Delete();
                    }
                }
            }

            foreach (FavoriteFolder folder in favorites)
            {
                if (folder.Category == MediaFolderCategory.Normal &&
                    folder.ItemExists)
                {
                    if ((folder.Attributes & FavoriteAttributes.Removeable) == FavoriteAttributes.Removeable)
                    {
                        folder.Delete();
                    }
                    if ((folder.Attributes & FavoriteAttributes.FolderEditable) == FavoriteAttributes.FolderEditable)
                    {
                        folder.Items.Clear();
                    }
                }
            }

            PhotoSyncTask psTask = new PhotoSyncTask(device.BaseDevice, new TransactionTask[0], this, null, null);
            psTask.Start();
            return task.WaitTaskDone(psTask);
        }

        private void OnClearAll(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Completed)
            {
                // On success, folders, favorites and all their items accept their changes.
                // InitDefaultFolders then makes sure the library and similar folders are present
                // again before the state returns to Sync.
                folderList.AcceptChanges();
                foreach (IPhotoFolder folder in folderList)
                {
                    ((PhotoFolder)folder).Items.AcceptChanges();
                }

                favorites.AcceptChanges();
                foreach (IFavoriteFolder favorite in favorites)
                {
                    ((FavoriteFolder)favorite).Items.AcceptChanges();
                }

                folderList.InitDefaultFolders();
                syncState = SyncState.Sync;
            }
            else
            {
                syncState = SyncState.Error;
            }
        }

        #endregion

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            // This checks the raw field, so the Error override in the SyncState property does not
            // by itself force a reload. ConnectToNewPC clears the library, and any other purpose
            // throws.
            switch (purpose)
            {
                case PurposeOfPrepareSave.Switch:
                case PurposeOfPrepareSave.UserDefined:
                    if (syncState == SyncState.Sync)
                    {
                        return new DummyAsyncTask(true, completed, userState);
                    }
                    return Load(completed, userState);
                case PurposeOfPrepareSave.ConnectToNewPC:
                    return ClearAll(completed, userState);
                default:
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        #region IPhotoManager 成员

        /// <summary>
        /// 修改 maxfolderId 为大于 Id 的值
        /// </summary>
        /// <param name="id"></param>
        public void UpdateMaxFolderId(int id)
        {
            if (id > maxfolderId)
            {
                maxfolderId = id;
            }
        }

        /// <summary>
        /// 生成新的 FolderId
        /// </summary>
        public int CreateNewFolderId()
        {
            // With maxfolderId at 7, this returns 8 and stores 8. A later UpdateMaxFolderId(5)
            // leaves it unchanged.
            return ++maxfolderId;
        }

        /// <summary>
        /// 修改 maxphotoId 为大于 Id 的值
        /// </summary>
        /// <param name="id"></param>
        public void UpdateMaxPhotoId(int id)
        {
            if (id > maxphotoId)
            {
                maxphotoId = id;
            }
        }

        /// <summary>
        /// 生成新的 PhotoId
        /// </summary>
        public int CreateNewPhotoId()
        {
            return ++maxphotoId;
        }

        public string CreateNewPhotoUID()
        {
            return GuidHelper.ToUUIDString(Guid.NewGuid());
        }

        /// <summary>
        /// A linear scan over every folder's items. When a photo sits in several folders, the
        /// instance in the earliest folder is returned.
        /// </summary>
        internal Photo Find(int id)
        {
            foreach (IPhotoFolder folder in folderList)
            {
                foreach (Photo photo in folder.Items) 
                {
                    if (photo.IntId == id)
                        return photo;
                }
            }
            return null;
        }

        /// <summary>
        /// Exact, case-sensitive UID match using the same scan as the id lookup.
        /// </summary>
        internal Photo Find(string UID)
        {
            foreach (IPhotoFolder folder in folderList)
            {
                foreach (Photo photo in folder.Items) 
                {
                    if (photo.UID == UID)
                        return photo;
                }
            }
            return null;
        }

        public ThumbFormat GetThumbFormat(System.Drawing.Size resolution)
        {
            return GetThumbFormat(resolution, ReadThumbFormats) ;
        }

        /// <summary>
        /// Only formats whose resolution or format path exists on the device are candidates. An
        /// exact area match stops the search; otherwise the smallest difference wins. For example,
        /// a request of 120x120 gives 14400, and a 100x100 format with insets of 10 measures
        /// 110*110=12100, an offset of 2300. The result is null when no candidate exists.
        /// </summary>
        private ThumbFormat GetThumbFormat(System.Drawing.Size resolution, ICollection<ThumbFormat> thumbFormats)
        {
            int minOffset = Int32.MaxValue;
            int size = resolution.Width * resolution.Height;
            ThumbFormat matchInfo = null;
            if (thumbFormats == null)
            {
                return null;
            }
            IOS.Protocols.AFCFileService ss = device.BaseDevice.FileService;
            foreach (ThumbFormat item in thumbFormats)
            {
                int offset = Math.Abs((item.width + item.inset.Vertical) * (item.height + item.inset.Horizontal) - size);
                if (item.GetResolutionPathExists(ss) || item.GetFormatPathExists(ss))
                {
                    if (offset == 0)
                    {
                        matchInfo = item;
                        break;
                    }
                    else if (offset < minOffset)
                    {
                        matchInfo = item;
                        minOffset = offset;
                    }
                }
            }
            return matchInfo;
        }

        #endregion

        #region private

        /// <summary>
        /// BeginRead and EndRead must be paired on the same thread, because Monitor.Exit throws
        /// when the calling thread does not hold the lock.
        /// </summary>
        public void BeginRead()
        {
            Monitor.Enter(syncRoot);
        }

        public void EndRead()
        {
            Monitor.Exit(syncRoot);
        }

        private void CountPhoto()
        {
            // photoCount sums each folder's ExitsCount. cloudNotExistCount counts photos in
            // cloud-category folders whose IsCloudExist is false.
            photoCount = 0;
            cloudNotExistCount = 0;
            foreach(PhotoFolder f in folderList)
            {
                photoCount += f.Items.ExitsCount;
                if(f.Category == MediaFolderCategory.CloudFiles)
                {
                    foreach (IPhoto photo in f.Items)
                    {
                        if (!((Photo)photo).IsCloudExist)
                            cloudNotExistCount++;
                    }
                }
            }
            isCount = true;
        }

        private SimilarPhotoSearchTask similarTask;
        public ZALRELIN.Device.IAsyncTask GetSimilarPhotoSearchTask(ZALRELIN.Device.PhotoParam param, ZALRELIN.Device.SyncCompletedHandler completed, object userState)
        {
            // A new search cancels the previous one and empties the similar folder. This method
            // returns the task without starting it.
            if (similarTask != null)
                similarTask.Cancel();
            folderList.SimilarFolder.Items.Clear();
            similarTask = new SimilarPhotoSearchTask(device.BaseDevice, param, completed, userState);
            similarTask.Completed += new SyncCompletedHandler(SimilarPhotoSearch_Completed);
            return similarTask;
        }

        void SimilarPhotoSearch_Completed(object sender, SyncCompletedEventArgs e)
        {
            // Cancelled searches change nothing, so a search replaced by a newer request cannot
            // overwrite the newer results.
            if (((AsyncTask)sender).CompletedStatus == TaskCompletedStatus.Cancel)
            {
                return;
            }
            PhotoFolder folder = folderList.SimilarFolder;
            folder.Items.Clear();
            // Each UID group gets the next SimilarID, starting at 0. UIDs not found in any folder
            // are skipped, but their group still uses up its id. For example, groups [a,b] and [c]
            // give a and b id 0 and c id 1.
            List<string>[] similarIdlists = (List<string>[])((AsyncTask)sender).Result;
            if (similarIdlists != null)
            {
                int similarId = 0;
                foreach (List<string> similarIdlist in similarIdlists)
                {
                    foreach (string similarUID in similarIdlist)
                    {
                        Photo item = Find(similarUID);
                        if (item != null)
                        {
                            item.SimilarID = similarId;
                            folder.Items.Add(item);
                        }
                    }
                    similarId++;
                }
            }
        }
        #endregion

        #region Properties

        internal IOSDevice Device
        {
            get {return device;}
        }

        public object SyncRoot
        {
            get { return syncRoot; }
        }

        public ICollection<ThumbFormat> ReadThumbFormats
        {
            get 
            {
                // Looked up once from product type, version and file service, then cached. A null
                // result is logged and stays null, so the lookup is retried on the next read.
                if (readThumbFormats == null)
                {
                    readThumbFormats = ThumbFormats.GetReadThumbFormats(device.BaseDevice.Info.ProductType, device.BaseDevice.Info.ProductVersion, device.BaseDevice.FileService);
                    if (readThumbFormats == null)
                    {
                        Loger.WriteLine("readThumbFormats and writeThumbFormats Not Support ", LogLevel.Error);
                    }
                }
                return readThumbFormats; 
            }
        }

        public ICollection<ThumbFormat> WriteThumbFormats
        {
            get 
            {
                if (writeThumbFormats == null)
                {
                    // Same lazy lookup and retry-on-null behaviour as ReadThumbFormats, based only
                    // on the base device.
                    writeThumbFormats = ThumbFormats.GetWriteThumbFormats(device.BaseDevice);
                    if (writeThumbFormats == null)
                    {
                        Loger.WriteLine("readThumbFormats and writeThumbFormats Not Support ", LogLevel.Error);
                    }
                }
                return writeThumbFormats; 
            }
        }

        internal PhotoDBRepairHelper RepairHelper
        {
            get {
                if (repairHelper == null)
                {
                    repairHelper = new PhotoDBRepairHelper(device);
                }
                return repairHelper;
            }
        }

        internal Transaction Transaction
        {
            get { return transaction; }
        }

        public PhotoFolderList Folders
        {
            get { return folderList; }
        }

        IPhotoFolderList IPhotoManager.Folders
        {
            get { return folderList; }
        }

        IFavoriteFolders IFavoriteManager.FavoriteFolders
        {
            get { return favorites; }
        }

        public FavoriteFolders Favorites
        {
            get { return favorites; }
        }

        public int PhotoCount
        {
            get
            {
                if (!isCount)
                {
                    CountPhoto();
                }
                return photoCount;
            }
        }

        public int CloudNotExistCount
        {
            get
            {
                if (!isCount)
                {
                    CountPhoto();
                }
                return cloudNotExistCount;
            }
        }

        public int LibraryPhotoCount
        {
            get
            {
                int result = 0;
                // Reading LibraryFolder adds a library folder when none exists, so this property
                // can change the folder list.
                PhotoFolder folder = folderList.LibraryFolder;
                if(folder != null)
                    result = folder.Items.Count;
                return result;
            }
        }

        #region IMobileResManager 成员

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Copy | MobileSyncMethods.Sync | MobileSyncMethods.DirectImport; }
        }

        public SyncState SyncState
        {
            get
            {
                // Reports Error instead of Sync when the library is empty while a database backup
                // exists and the device is online. The stored field itself stays Sync.
                if (syncState == SyncState.Sync && LibraryPhotoCount == 0
                    && this.RepairHelper.HasBackup && device.Connection.IsOnline)
                {
                    return SyncState.Error;
                }
                else
                {
                    return syncState;
                }
            }
            internal set
            {
                syncState = value;
            }
        }

        public int SyncVersion
        {
            // OnLoadWorker bumps this version after each successful load.
            get { return ((DataItemListInternal)folderList).SyncVersion; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return syncSupports; }
        }

        public string[] SupportFileExtensions
        {
            get { 
                Version ver = device.BaseDevice.Info.ProductVersion;
                // Devices with major version 11 or later get the longer extension list.
                if (ver.Major >= 11)
                {
                    return ios11supportFileExtensions;
                }
                else
                {
                    return supportFileExtensions;
                }
            }
        }

        public IEncodeParams EncodeParams
        {
            // Encoding parameters are built fresh on every read from the device screen size for
            // photo media.
            get { return EPEncodeParams.Build(device.DeviceInfo.ScreenSize, ZALRELIN.Device.MediaType.Photo, MobilePlatformID.IOSCommon); }
        }

        public MediaCapacitability Capacitabilities
        {
            get { return MediaCapacitability.CanSortable | MediaCapacitability.CanNewAlbum | MediaCapacitability.CanDelAlbum | MediaCapacitability.CanSetCover | MediaCapacitability.CanSetAlbumName; }
        }

        public MobileResLoadWays LoadWays
        {
            get
            {
                return MobileResLoadWays.Library | MobileResLoadWays.Offline |MobileResLoadWays.LibraryOffline;
            }
        }
        #endregion
        #endregion
    }
}
