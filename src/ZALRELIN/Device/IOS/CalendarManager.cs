/*
 * Coordinates loading, clearing and saving of an iOS device's calendars and events, and keeps an
 * overall SyncState next to the two lists. A load runs on a worker that clears both lists. It
 * reads the library when the device is not in backup mode and the requested way allows it, and
 * reads the calendar database once contact data has been ensured. Per-item saves and list loads
 * are queued into a Transaction. When that transaction commits, OnCommiting merges every queued
 * CalendarSaveTask into one database save and runs the other sync tasks inside a single
 * sync-service session. Save and ClearAll on the manager itself start their own task at once
 * instead.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Common;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Calendars;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// 提供关于IPad/IPhone/IPod Touch日历的功能
    /// 采用备份模式,下载,修改,回传
    /// </summary>
    internal class CalendarManager : ICalendarManager
    {
        private IOSDevice device;
        private CalendarEventList events;
        private CalendarList calendars;
        private SyncState syncState;
        /// <summary>
        /// Collects tasks from AddTask and AddTaskDelayCommit. Its Commiting event is handled by
        /// OnCommiting, which does the device work.
        /// </summary>
        private Transaction transaction;
        private long dbSize = 0;

        public CalendarManager(IOSDevice device)
        {
            this.device = device;
            this.calendars = new CalendarList(this);
            this.events = new CalendarEventList(this);
            this.transaction = new Transaction();
            // Subscribing in the constructor means every commit of this transaction goes through
            // OnCommiting.
            transaction.Commiting += this.OnCommiting;
        }

        public void MarkDirted()
        {
            // Only the two lists are marked Dirty. The manager's own syncState is left alone, so
            // PrepareSave for Edit still sees the last load result.
            calendars.SyncState = SyncState.Dirty;
            events.SyncState = SyncState.Dirty;
        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            // The task is started at once rather than queued in the transaction.
            AsyncTask task = GetLoadTask(SyncLoadKind.Loading, MobileResLoadWay.UnKown, completed, userState);
            task.Start();

            return task;
        }

        public IAsyncTask Load(MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = GetLoadTask(SyncLoadKind.Loading, loadWay, completed, userState);
            task.Start();

            return task;
        }

        public AsyncTask GetLoadTask(SyncLoadKind loadKind, MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState)
        {
            // loadKind and loadWay are forwarded unchanged to OnLoadWorker when the task runs.
            return AsyncTask.NewTask<SyncLoadKind, MobileResLoadWay>(String.Empty, this.OnLoadWorker, loadKind, loadWay, completed, userState);
        }

        private bool OnLoadWorker(AsyncTask task, SyncLoadKind loadKind, MobileResLoadWay loadWay)
        {
            // Reading is set before the lock is taken, so the state can already read Reading while
            // another run of this worker still holds the lock.
            this.syncState = SyncState.Reading;
            // Locking the event list's SyncRoot stops two runs of this worker from clearing and
            // filling the lists at the same time.
            lock (this.Events.SyncRoot)
            {
                Loger.Info("<IOS_Calender> OnLoadWorker ");
                // Both lists are emptied first, so a load that fails leaves them empty rather than
                // mixed with items from an earlier load.
                this.Calendars.ListClear();
                this.Events.ListClear();
                Boolean libraryLoaded = false;
                // The library read is skipped in backup mode, and otherwise only when the
                // requested way does not take in the library.
                if (!device.BackupManager.InBackupMode && MobileResLoadWayHelper.IsUnknownOrInclude(loadWay, MobileResLoadWay.Library))
                {
                    CalendarLoadSyncTask loadTask = new CalendarLoadSyncTask(this, null, null);
                    libraryLoaded = task.ExecuteTask(loadTask, null, default(TaskStep), 0.05); 
                }
                Boolean databaseLoaded = false;
                if (MobileResLoadWayHelper.IsUnknownOrInclude(loadWay, MobileResLoadWay.Database))
                {
                    // The contact manager's load must succeed first. If it fails, the calendar
                    // database is not read and databaseLoaded stays false.
                    databaseLoaded = device.ContactManager.EnsureLoadNoBackupMode(task, default(SyncLoadKind), 0.9);
                    if (databaseLoaded)
                    {
                        CalendarLoadDBTask taskDB = new CalendarLoadDBTask(this, loadKind, loadWay, null, null);
                        // Or-ing in libraryLoaded makes a failed database read still count as
                        // loaded when the library read worked. For example, library true and
                        // database task false gives true.
                        databaseLoaded = task.ExecuteTask(taskDB, null, default(TaskStep), task.RemainWeight) || libraryLoaded;
                    }
                }
                // Called whether or not either read succeeded.
                this.Calendars.AcceptChanges();
                this.Events.AcceptChanges();
                // Either source is enough. Library true with database false gives Normal; only
                // both false gives Failure, and the method returns the same outcome.
                if (databaseLoaded || libraryLoaded)
                {
                    this.syncState = SyncState.Normal;
                }
                else
                {
                   this.syncState = SyncState.Failure;
                }
                Loger.Info("<IOS_Calender> OnLoadWorker Calendars.Count:" + Calendars.Count + ",Events.Count:" + Events.Count);
                return databaseLoaded || libraryLoaded;
            }
        }

        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            // OnClear is combined ahead of completed, so the lists are already emptied when the
            // caller's handler runs.
            IAsyncTask task = new CalendarClearAllSyncTask(this, new SyncCompletedHandler(OnClear) + completed, userState);
            task.Start();

            return task;
        }

        private void OnClear(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Successed)
            {
                // The local lists are emptied only on success. On failure they keep their items
                // and only the state becomes Failure.
                this.Calendars.ListClear();
                this.Events.ListClear();
                this.syncState = SyncState.Normal;
            }
            else
            {
                this.syncState = SyncState.Failure;
            }
        }

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            // New needs nothing loaded and completes at once. Edit reloads unless the manager is
            // already Normal. Restore clears the device's calendars first. Any other value throws
            // ArgumentOutOfRangeException.
            switch (purpose)
            {
                case PurposeOfPrepareSave.New:
                    {
                        return new DummyAsyncTask(true, completed, userState);
                    }
                case PurposeOfPrepareSave.Edit:
                    {
                        if (this.SyncState == SyncState.Normal)
                        {
                            return new DummyAsyncTask(true, completed, userState);
                        }
                        return this.Load(completed, userState);
                    }
                case PurposeOfPrepareSave.Restore:
                    {
                        return ClearAll(completed, userState);
                    }
                default:
                    {
                        throw new ArgumentOutOfRangeException("Purpose");
                    }
            }
        }

        public IAsyncTask CheckLoad(PurposeOfPrepareLoad purpose, SyncCompletedHandler completed, object userState)
        {
            // A null return means there is nothing to wait for: the purpose is New, or the device
            // supports file relay. Otherwise a backup check task is started and returned.
            if (purpose != PurposeOfPrepareLoad.New && !device.BaseDevice.Info.SupportFileRelay)
            {
                IAsyncTask task = new IOSBackupCheckLoadTask(this.device, completed, userState);
                task.Start();
                return task;
            }
            return null;
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            // Unlike CheckLoad, only Edit starts the check here; New and Restore return null.
            if (purpose == PurposeOfPrepareSave.Edit && !device.BaseDevice.Info.SupportFileRelay)
            {
                IAsyncTask task = new IOSBackupCheckLoadTask(this.device, completed, userState);
                task.Start();
                return task;
            }
            return null;
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Read | MobileSyncMethods.FileRelay | MobileSyncMethods.Backup; }
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            // This save runs at once as its own task, outside the transaction that the lists and
            // single items use.
            CalendarSaveSyncTask syncTask = new CalendarSaveSyncTask(this, new SyncCompletedHandler(OnSave) + completed, userState);
            syncTask.Start();

            return syncTask;
        }

        private void OnSave(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Successed)
            {
                // Changes are accepted only on success; a failed save leaves both lists as they
                // were.
                this.Calendars.AcceptChanges();
                this.Events.AcceptChanges();
            }
        }


        public CalendarEventList Events
        {
            get { return this.events; }
        }

        public CalendarList Calendars
        {
            get { return this.calendars; }
        }

        ICalendarList ICalendarManager.Calendars
        {
            get { return this.calendars; }
        }

        ICalendarEventList ICalendarManager.Events
        {
            get { return this.events; }
        }

        public IOSDevice Device
        {
            get { return this.device; }
        }

        public SyncState SyncState
        {
            get { return syncState; }
        }

        public int SyncVersion
        {
            // Combines the two lists' versions by adding them.
            get { return this.events.SyncVersion + this.calendars.SyncVersion; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Add | MobileSyncSupports.Modify; }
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
            // Commits with a batch count of -1 and no callback or user state.
            return this.Commit(-1, null, null);
        }

        public IAsyncTask Commit(int batchCount, SyncCompletedHandler callback, object userState)
        {
            return this.transaction.Commit(batchCount, callback, userState);
        }

        /// <summary>
        /// 加入事务
        /// </summary>
        /// <param name="task"></param>
        internal void AddTask(AsyncTask task)
        {
            this.transaction.AddTask(task);
        }

        internal void AddTaskDelayCommit(AsyncTask task)
        {
            // Every task is queued with BatchCount, so AddTaskBatch always receives the fixed
            // threshold of 50.
            this.transaction.AddTaskBatch(task, this.BatchCount);
        }

        public IAsyncTask WaitCommit(SyncCompletedHandler callback, object userState)
        {
            return this.transaction.WaitCommit(callback, userState);
        }

        private bool OnCommiting(AsyncTask task, object userState)
        {
            // A commit with no queued tasks succeeds without touching the device; otherwise the
            // result is DoCommit's.
            return this.transaction.CommitingTaskCount <= 0
                    || this.DoCommit(task, null);
        }

        private bool DoCommit(AsyncTask task, object userState)
        {
            bool done = true;
            // The two queries split the queued tasks by type. Item saves go to the calendar
            // database, and other sync tasks, such as the lists' load tasks, go through the sync
            // service.
            ICollection<CalendarSaveTask> saveTasks = this.transaction.GetCommitingTasks<CalendarSaveTask>();
            ICollection<MobileSyncTask> miscTasks = this.transaction.GetCommitingTasks<MobileSyncTask>();

            if (saveTasks.Count > 0)
            {
                // All queued item saves are merged into one database save instead of running one
                // by one.
                CalendarSaveSyncTask saveForDB = new CalendarSaveSyncTask(this, null, null);
                saveForDB.AddTasks(saveTasks);
                done = task.ExecuteTask(saveForDB, 1);
            }
            if (miscTasks.Count > 0)
            {
                // The service and the session are disposed when their blocks end, whether or not
                // the tasks succeed.
                using (MobileSyncService service = new MobileSyncService(this.device.BaseDevice))
                {
                    if (service.Start())
                    {
                        // The session is opened and checked for Started; each task is then given
                        // the service object itself.
                        using (MobileSyncSession session = service.NewContactsSession)
                        {
                            // When the service or session fails to start, the misc tasks are
                            // skipped, and done is set to false.
                            if (session.Started)
                            {
                                foreach (MobileSyncTask ctask in miscTasks)
                                {
                                    ctask.SyncService = service;
                                    // &= keeps running the remaining tasks after a failure. done
                                    // ends false if any one of them fails, or if the database save
                                    // above failed.
                                    done &= task.ExecuteTask(ctask);
                                }
                            }
                            else
                            {
                                done = false;
                            }
                        }
                    }
                    else
                    {
                        done = false;
                    }
                }
            }
            return done;
        }

        public Boolean InTransaction
        {
            get { return this.transaction.InTransaction; }
        }

        public Int32 BatchCount
        {
            // 阀值是50
            get { return 50; }
        }
        public MobileResLoadWays LoadWays { get { return MobileResLoadWays.DataBase | MobileResLoadWays.Library; } }

        public long DBSize
        {
            get { return dbSize; }
            internal set { dbSize = value; }
        }
    }
}
