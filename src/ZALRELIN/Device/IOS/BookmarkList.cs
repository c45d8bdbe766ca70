/*
 * Holds the manager's bookmarks and drives loading and saving them. A load runs on an AsyncTask
 * under the list's SyncRoot lock: it clears the list, tries the backup-database path first, falls
 * back to the sync-service path, and sets SyncState from the outcome. A save builds one
 * BookmarkSaveTask per changed item inside a MultiAsyncTask and hands it to the owner for delayed
 * commit. maxId tracks the highest Id seen so new bookmarks get the next one, and the Id and
 * SyncId lookups convert parent links between the two schemes.
 */
using System;
using System.Threading;
using ZALRELIN.Common;
using ZALRELIN.Serialization;
using ZALRELIN.Device.IOS.Protocols;
namespace ZALRELIN.Device.IOS
{
    class BookmarkList : DataItemList<Bookmark, IBookmark>, IBookmarkList
    {
        private BookmarkManager owner;
        private SyncState syncState;

        /// <summary>
        /// Highest bookmark Id seen. Nothing in this class lowers it, not even Reset, so the Ids
        /// that Add hands out keep rising across reloads.
        /// </summary>
        private int maxId;

        internal BookmarkList(BookmarkManager owner)
        {
            this.owner = owner;
        }

        internal void Reset()
        {
            syncState = SyncState.NotLoad;
            ListClear();
        }

        internal void UpdateMaxId(int newId)
        {
            if (newId > maxId)
            {
                maxId = newId;
            }
        }

        /// <summary>
        /// Raises maxId to the added item's Id when that Id is larger; for example, adding Id 40
        /// when maxId is 35 makes maxId 40.
        /// </summary>
        protected override void OnAddItem(Bookmark item)
        {
            base.OnAddItem(item);
            UpdateMaxId(item.Id);
        }

        /// <summary>
        /// A new bookmark goes to the end, because Position equals the count before adding. Its Id
        /// is assigned after Add: with maxId at 35 the item gets 36 and maxId becomes 36.
        /// </summary>
        public IBookmark Add(string title, string url, int parentId, BookmarkType type)
        {
            Bookmark item = new Bookmark(owner, title, url, parentId, type);
            item.Position = Count;
            Add(item);
            item.Id = ++maxId;
            return item;
        }

        /// <summary>
        /// 根据记录id查找一条bookmark记录
        /// </summary>
        public IBookmark Find(int id)
        {
            // Linear scan that returns the first match, or null when no item has that Id.
            foreach (Bookmark item in this)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// 根据SyncId查找相应的Bookmark
        /// </summary>
        public Bookmark Find(String syncId)
        {
            foreach (Bookmark item in this)
            {
                if (item.SyncId == syncId)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// 根据Id查找相应Bookmark的SyncId
        /// </summary>
        public String FindSyncId(int id)
        {
            foreach (Bookmark item in this)
            {
                if (item.Id == id)
                {
                    return item.SyncId;
                }
            }
            return null;
        }

        /// <summary>
        /// 根据SyncId查找相应Bookmark的Id
        /// </summary>
        public int FindId(String syncId)
        {
            // A null or empty SyncId returns 0 without scanning, and a SyncId with no match also
            // returns 0. In FixParentId, an item with no parent SyncId therefore gets ParentId 0.
            if (!string.IsNullOrEmpty(syncId))
            {
                foreach (Bookmark item in this)
                {
                    if (item.SyncId == syncId)
                    {
                        return item.Id;
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// 修复所有Bookmark的父Id,
        /// </summary>
        public void FixParentId()
        {
            // Turns each item's parent link from a SyncId into an Id; for example, a parent SyncId
            // that matches the item with Id 7 gives ParentId 7. BookmarkLoadSyncTask calls this
            // after loading records that carry SyncIds.
            foreach (Bookmark item in owner.Bookmarks)
            {
                item.ParentId = FindId(item.ParentSyncId);
            }
        }
        /// <summary>
        /// 修复所有Bookmark的父SyncId,
        /// </summary>
        public void FixParentSyncId()
        {
            // The reverse of FixParentId: a ParentId that matches no item gives a null
            // ParentSyncId.
            foreach (Bookmark item in owner.Bookmarks)
            {
                item.ParentSyncId = FindSyncId(item.ParentId);
            }
        }

        /// <summary>
        /// 异步加载Bookmark
        /// </summary>
        /// <param name="completed"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            // Loading with Unknown lets both the backup path and the sync path be considered.
            AsyncTask task = GetLoadTask(MobileResLoadWay.Unknown, completed, userState);
            task.Start();
            return task;
        }

        public IAsyncTask Load(MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = GetLoadTask(loadWay, completed, userState);
            task.Start();
            return task;
        }

        public AsyncTask GetLoadTask(MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState)
        {
            return AsyncTask.NewTask<MobileResLoadWay>(string.Empty, new AsyncTaskFunc<MobileResLoadWay>(OnLoadWorker), loadWay, completed, userState);
        }

        bool OnLoadWorker(AsyncTask task, MobileResLoadWay loadWay)
        {
            // The state switches to Loading before the lock is taken, so readers can see Loading
            // while another load still holds SyncRoot.
            SyncState = SyncState.Loading;
            
            object obj = SyncRoot;
            // Holding SyncRoot makes concurrent loads, and any other code that locks it, wait
            // until this load finishes.
            Monitor.Enter(obj);

            try
            {
                Loger.Info("<IOS_BookMark> OnLoadWorker ");
                ListClear();
                bool onlineSuccess = false, offlineSuccess = false;
                if (MobileResLoadWayHelper.IsUnknownOrInclude(loadWay, MobileResLoadWay.Backup))
                {
                    BookmarkLoadDBTask _task = new BookmarkLoadDBTask(owner, SyncLoadKind.Partial, loadWay, null, null);
                    // The backup-database path carries 95% of the progress weight and the sync
                    // path 5%.
                    offlineSuccess = task.ExecuteTask(_task, null, TaskStep.Download, 0.95);
                }

                // The sync service is tried only when the backup load did not succeed, the device
                // is not in backup mode, and loadWay allows Sync.
                if (!offlineSuccess && (!owner.Device.BackupManager.InBackupMode) 
                    && MobileResLoadWayHelper.IsUnknownOrInclude(loadWay, MobileResLoadWay.Sync))
                {
                    BookmarkLoadSyncTask _task = new BookmarkLoadSyncTask(owner, null, null);
                    onlineSuccess = task.ExecuteTask(_task, null, TaskStep.Download, 0.05);
                }

                // AcceptChanges runs even when both paths failed, so whatever reached the list is
                // marked accepted.
                AcceptChanges();

                // The version is increased only when at least one path succeeded; a failed load
                // leaves it unchanged and sets LoadFailed.
                if (offlineSuccess | onlineSuccess)
                {
                    IncVersion();
                    SyncState = SyncState.Loaded;
                } 
                else
                {
                    SyncState = SyncState.LoadFailed;
                }

                Loger.Info("<IOS_BookMark> OnLoadWorker count:" + Count);
                return offlineSuccess | onlineSuccess;
            }
            finally
            {
                Monitor.Exit(obj);
            }
        }

        private void OnLoad(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Success)
            {
                syncState = SyncState.Loaded;
            }
            else
            {
                syncState = SyncState.LoadFailed;
            }
        }

        /// <summary>
        /// 异步保存Bookmark
        /// </summary>
        /// <param name="completed"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            return Save(completed, null, userState);
        }

        /// <summary>
        /// The task is not started here; it goes to the owner through AddTaskDelayCommit.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, object userState)
        {
            AsyncTask task = GetSaveTask(completed, itemCallback, userState);
            owner.AddTaskDelayCommit(task);
            return task;
        }

        public AsyncTask GetSaveTask(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, object userState)
        {
            MultiAsyncTask task = new MultiAsyncTask(completed, userState);
            // Only items returned by GetChanges get a save task, so with no changes the
            // MultiAsyncTask holds no children.
            foreach (Bookmark item in GetChanges())
            {
                task.Add(new BookmarkSaveTask(item, itemCallback, userState));
            }
            return task;
        }

        /// <summary>
        ///	获取设备当前支持的同步方式
        /// </summary>
        public MobileSyncMethods SupportSyncMethods
        {
            get
            {
                return MobileSyncMethods.Add
                    | MobileSyncMethods.DeleteOne | MobileSyncMethods.DeleteAll;
            }
        }

        /// <summary>
        /// 获取非预置书签
        /// </summary>
        public int GetNoPresetCount()
        {
            int count = 0;
            foreach (Bookmark item in this)
            {
                if (item.Kind != BookmarkKind.Preset)
                {
                    count += 1;
                }
            }
            return count;
        }

        public SyncState SyncState
        {
            get
            {
                return syncState;
            }
            internal set
            {
                syncState = value;
            }
        }

        public MobileSyncSupports SyncSupports
        {
            get
            {
                return MobileSyncSupports.Add 				//是否支持添加记录 
 				|MobileSyncSupports.Save	
				| MobileSyncSupports.Read;					//是否支持读取记录 
            }
        }
    }
}
