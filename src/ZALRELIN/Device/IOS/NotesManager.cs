/*
 * Coordinates loading, clearing and saving of an iOS device's notes around one folder list and one
 * transaction. Loading clears the folders and refills them from the backup database, falling back
 * to a sync copy only on devices below version 11 outside backup mode. Writes queued by folders
 * and notes collect in the transaction; when it commits, OnCommiting gathers the queued note tasks
 * into one NotesSaveSyncTask. Clearing takes a load-then-transaction path from major version 11
 * and a single sync clear task below it. The folder list's SyncState is the shared status all
 * these paths read and set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel.Design;
using Microsoft.Win32;
using ZALRELIN.Common;
using ZALRELIN.Device;

using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    /// <summary>提供对IOS备忘录管理功能。
    /// </summary>
    class NotesManager : INotesManager
    {
        IOSDevice device;
        NoteFolderList folders;

        /// <summary>
        /// Collects queued tasks between BeginTransaction and Commit; its Commiting event is wired
        /// to OnCommiting in the constructor, which turns the queued note tasks into one device
        /// write.
        /// </summary>
        ZALRELIN.Device.Transaction transaction;



        public NotesManager(IOSDevice device)
        {
            this.device = device;
            this.folders = new NoteFolderList(this);

            transaction = new ZALRELIN.Device.Transaction();
            transaction.Commiting += OnCommiting;
        }

        /// <summary>标记成数据以修改。
        /// </summary>
        public void MarkDirted()
        {
            // Only the state changes, not the data; because Dirty is not Serialized, a later
            // PrepareSave for Save reloads.
            folders.SyncState = SyncState.Dirty;
        }




        /// <summary>数据集的最大Id号
        /// </summary>
        private int maxId = 10;
        /// <summary>
        /// Pre-increments a counter that starts at 10, so the first generated id is 11; UpdateMaxId
        /// raises the counter as notes are added so generated ids exceed loaded ones.
        /// </summary>
        internal int IncId()
        {
            return ++maxId;
        }

        /// <summary>
        /// Only raises the counter; a smaller or equal id leaves it unchanged.
        /// </summary>
        internal void UpdateMaxId(int id)
        {
            if (id > maxId)
            {
                maxId = id;
            }
        }


        /// <summary>异步载入。
        /// </summary>
        /// <returns></returns>
        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            return Load(MobileResLoadWay.Unspecified, completed, userState);
        }






        /// <summary>
        /// Starts the task directly instead of queueing it on the transaction, unlike the
        /// folder-level load.
        /// </summary>
        public IAsyncTask Load(MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = GetLoadTask(SyncLoadKind.Load, loadWay, completed, userState);

            task.Start();
            return task;
        }

        public AsyncTask GetLoadTask(SyncLoadKind loadKind,
           MobileResLoadWay loadWay,
           SyncCompletedHandler completed,
           object userState)
        {
            return AsyncTask.NewTask(
               string.Empty,
               OnLoadWorker, loadKind, loadWay, completed, userState);

        }

        /// <summary>
        /// Sets Loading before taking the lock, then holds folders.SyncRoot for the whole refill,
        /// so other code locking the same root waits until the list is complete.
        /// </summary>
        private bool OnLoadWorker(AsyncTask task, SyncLoadKind loadKind, MobileResLoadWay loadWay)
        {
            this.folders.SyncState = SyncState.Loading;
            lock (this.folders.SyncRoot)
            {
                Loger.Info("<IOS_Notes> OnLoadWorker");
                this.folders.ListClear();
                bool ret = false;
                bool ret1 = false;
                if (loadWay.IsUnknownOrInclude(MobileResLoadWay.IosBackupDb))
                {
                    NotesLoadDBTask nldTask = new NotesLoadDBTask(this, loadKind, loadWay, null, null);
                    ret = task.ExecuteTask(nldTask, null, TaskStep.None, 0.95) || ret1;
                }

                // The sync copy fallback runs only when the database load did not succeed, the
                // device is not in backup mode, the load way permits SyncCopy and the version is
                // below 11.0; e.g. a 10.3 device whose database load failed gets here, an 11.x
                // device never does.
                if (!device.BackupManager.InBackupMode && loadWay.IsUnknownOrInclude(MobileResLoadWay.SyncCopy)
                    && !ret && device.BaseDevice.Info.ProductVersion < new System.Version(11, 0))
                {
                    NotesLoadSyncTask newTask = new NotesLoadSyncTask(this, null, null);
                    ret1 = task.ExecuteTask(newTask, null, TaskStep.None, 0.05);
                }

                // Accepts the refilled list as the baseline, so freshly loaded items are not
                // picked up as changes by a later save.
                this.folders.AcceptChanges();
                // Success of either source marks the list Serialized; if neither succeeded it is
                // marked Error.
                if (ret || ret1)
                {
                    this.folders.SyncState = SyncState.Serialized;
                }
                else
                {
                    this.folders.SyncState = SyncState.Error;
                }


                // The total is only logged and does not affect the result.
                int count = 0;
                foreach (INoteFolder folder in Folders)
                {
                    count += folder.Items.Count;
                }

                Loger.Info("<IOS_Notes> OnLoadWorker count :" + count);
                return ret || ret1;

            }
            
        }

        /// <summary>清除所有的备忘录。。
        /// 如果使用iTunes备份（11.0.1)的方法，就必须知道备份文件是哪个，只能从WMM缓存文件里恢复。
        /// </summary>
        /// <param name="completed"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        public IAsyncTask ClearAll(bool needLoad, SyncCompletedHandler completed, object userState)
        {
            // From major version 11 the clear goes through a transaction, optionally after a load;
            // below 11 a single sync clear task runs, with OnClear called before the caller's
            // handler.
            if( device.BaseDevice.Info.ProductVersion.Major>=11)
            {
                MultiAsyncTask ma = new MultiAsyncTask(completed, userState);
                // The load is skipped when needLoad is false, as on the Override path of
                // PrepareSave, or when the list is already Serialized.
                if(needLoad && (this.folders.SyncState != SyncState.Serialized))
                    ma.Add(GetLoadTask(SyncLoadKind.Unspecified,MobileResLoadWay.Unspecified, null, null));
                ma.Add(new AsyncTask(ClearWorker, null));
                ma.Start();
                return ma;
            }
            else
            {
                SyncCompletedHandler purgedCb = new SyncCompletedHandler(OnClear);
                purgedCb += completed;
                NotesClearAllSyncTask task = new NotesClearAllSyncTask(this, purgedCb, userState);
                task.Start();
                return task;
            }
        }

        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            return ClearAll(true, completed, userState);
        }   

        private bool ClearWorker(AsyncTask task, object userState)
        {
            bool ret = false;

            // An already loaded, empty folder list counts as cleared without touching the device.
            if (this.folders.SyncState == SyncState.Serialized && this.folders.Count == 0)
            {
                ret = true;
            }
            else
            {
                // Clears the local folders inside a transaction, queues the device-side clear,
                // then commits with batchCount -1 and waits; OnClear settles the local state when
                // the commit reports back.
                this.BeginTransaction();
                this.folders.Clear();

                transaction.AddTask(new ClearAllNotesTask(this,null,null));

                ret = task.WaitTaskDone(Commit(-1, OnClear, null));
            }
            return ret;
        }

        /// <summary>
        /// On success the list is emptied, accepted as the baseline and marked Serialized, so a
        /// following PrepareSave for Save does not reload; on failure it is marked Error.
        /// </summary>
        private void OnClear(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Success)
            {
                this.folders.ListClear();
                this.folders.AcceptChanges();
                this.folders.SyncState = SyncState.Serialized;
            }
            else
            {
                this.folders.SyncState = SyncState.Error;
            }
        }


        /// <summary>
        /// Preview needs no preparation and gets a dummy task created with true; Save loads only
        /// when not Serialized; Override clears without loading first; any other purpose throws.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.PreviewOrSimulate:
                    return new DummyAsyncTask(true, completed, userState);
                case PurposeOfPrepareSave.Save:
                    if (this.SyncState == SyncState.Serialized)
                    {
                        return new DummyAsyncTask(true, completed, userState);
                    }
                    else
                    {
                        return this.Load(completed, userState);
                    }

                case PurposeOfPrepareSave.Override:
                    return this.ClearAll(false, completed, userState);

                default:
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }

        public IAsyncTask CheckLoad(PurposeOfPrepareLoad purpose,
           SyncCompletedHandler completed,
           object userState)
        {
            // A backup check runs only for non-preview purposes on devices without file relay
            // support; otherwise null is returned and there is no task to wait on.
            if (purpose != PurposeOfPrepareLoad.PreviewOrSimulate && !this.device.BaseDevice.Info.SupportFileRelay)
            {
                IOSBackupCheckLoadTask backupTask = new IOSBackupCheckLoadTask(this.device, completed, userState);
                backupTask.Start();
                return backupTask;
            }
            return null;
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, 
            SyncCompletedHandler completed,
            object userState)
        {
            // From major version 11, every purpose except DirectOutput gets a restore check;
            // Override skips the backup before restore, all other purposes keep it.
            if ((purpose != PurposeOfPrepareSave.DirectOutput) && this.device.BaseDevice.Info.ProductVersion.Major >= 11)
            {
                bool backupBeforeRestore = !(purpose == PurposeOfPrepareSave.Override);
                IOSRestoreCheckSaveTask backupTask = new IOSRestoreCheckSaveTask(this.device, backupBeforeRestore, completed, userState);
                backupTask.Start();
                return backupTask;
            }
            return null;
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get
            {
                return MobileSyncMethods.SyncCopy;
            }
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            NotesSaveSyncTask task = new NotesSaveSyncTask(this,
               (SyncCompletedHandler)Delegate.Combine(
               new SyncCompletedHandler(OnSave), completed), userState);
            task.Start();
            return task;
        }

        private void OnSave(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Success)
            {
                // Only success accepts the changes; after a failure the pending changes stay
                // marked as changed.
                this.Folders.AcceptChanges();
            }
        }

        public NoteFolderList Folders
        {
            get
            {
                return this.folders;
            }
        }

        INoteFolderList INotesManager.Folders
        {
            get
            {
                return this.folders;
            }
        }

        public IOSDevice Device
        {
            get
            {
                return this.device;
            }
        }

        public SyncState SyncState
        {
            get
            {
                return this.folders.SyncState;
            }
        }
        public int SyncVersion
        {
            get
            {
                return this.folders.SyncVersion;
            }
        }

        public MobileSyncSupports SyncSupports
        {
            get
            {
                return MobileSyncSupports.SyncSelected | MobileSyncSupports.Customizable;
            }
        }


        public string DBDir
        {
            get
            {
                // Local temp path, then the device UDID, then UserDatabases, then Notes, joined in
                // that order.
                return PathUtils.Combine(PathUtils.Combine(IOSConfig.LocalTempPath, device.BaseDevice.UDID, "UserDatabases"), "Notes");
            }
        }

        private long dbSize;
        public long DBSize
        {
            get
            {
                return dbSize;
            }
            internal set
            {
                dbSize = value;
            }
        }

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
            return Commit(-1, null, null);
        }


        public IAsyncTask Commit(int batchCount, SyncCompletedHandler callback, object userState)
        {
            return this.transaction.Commit(batchCount, callback, userState);
        }

        internal void AddTask(AsyncTask task)
        {
            transaction.AddTask(task);
        }

        internal void AddTaskDelayCommit(AsyncTask task)
        {
            transaction.AddTaskDelayCommit(task);
        }


        /// <summary>等待当前事务处理结束。
        /// 当前事务不一定是以任务的形式出现。
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        public IAsyncTask WaitCommit(SyncCompletedHandler callback, object userState)
        {
            return transaction.WaitCommit(callback, userState);
        }


        private bool OnCommiting(AsyncTask task, object userState)
        {
            // A commit with no queued tasks succeeds without any device write; otherwise DoCommit
            // performs the write.
            return transaction.CommitingTaskCount <= 0 || DoCommit(task, null);
        }

        private bool DoCommit(AsyncTask task, object userState)
        {
            // Only the NoteSyncTask entries of the commit are gathered into one sync save task,
            // which runs inside the committing task so its result becomes the commit's result.
            ICollection<NoteSyncTask> tasks = transaction.GetCommitingTasks<NoteSyncTask>();
            NotesSaveSyncTask saveTask = new NotesSaveSyncTask(this, null, null);
            saveTask.AddTasks(tasks);

            return task.ExecuteTask(saveTask, 1.0);
        }



        public bool InTransaction
        {
            get
            {
                return transaction.InTransaction;
            }
        }

        public int BatchCount
        {
            get
            {
                // The same -1 that the parameterless Commit passes as batchCount.
                return -1;
            }
        }

        public MobileResLoadWays LoadWays
        {
            get
            {
                return MobileResLoadWays.SyncCopy | MobileResLoadWays.IosBackupDb ;
            }
        }
    }
}
