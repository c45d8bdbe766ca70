/*
 * Manages WhatsApp data on an iOS device. It owns the thread list, a Transaction that collects
 * tasks, and counters used to number new threads and messages. Threads, message lists and thread
 * lists queue their save tasks here through AddTaskDelayCommit, and Commit runs them, with each
 * committing pass marking the thread statistics dirty. ClearAll optionally loads the threads
 * first, then clears them and commits a ClearAllWhatsappTask, updating thread state in OnClearAll.
 * The prepare and check methods choose backup-check or restore-check tasks from device
 * capabilities before a load or save.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Core;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    class WhatsappManager : IWhatsappManager
    {
        private IOSDevice device;
        /// <summary>
        /// Raised by the WhatsappThread record constructor to the largest loaded id, and
        /// pre-incremented by WhatsappThreadList.Add. Example: after threads 3 and 7 are loaded it
        /// is 7, so the next new thread gets 8.
        /// </summary>
        internal Int32 maxThreadId = 0;
        /// <summary>
        /// Pre-incremented by WhatsappMsgItemList.Add and shared across all threads. Starting from
        /// 0, the first new message gets id 1.
        /// </summary>
        internal Int32 maxMsgId = 0;
        private WhatsappThreadList threads;
        private Transaction transaction;
        internal IList<String> attachmentFiles; //存放attach文件名列表

        public WhatsappManager(IOSDevice device)
        {
            this.device = device;

            threads = new WhatsappThreadList(this);

            transaction = new Transaction();
            // Hooked so that the transaction calls OnCommiting while it commits.
            transaction.Commiting += OnCommiting;
        }
        #region Destructor

        ~WhatsappManager()
        {
            // The finalizer passes false, so it never rolls back; only an explicit Dispose does.
            Dispose(false);
        }

        #endregion
        #region IDisposable members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                transaction.Rollback();
            }
        }

        #endregion

        /// <summary>
        /// Dirties both the list and its statistics, so MsgCount stops returning the cached count.
        /// </summary>
        public void MarkDirted()
        {
           threads.MarkDirty();
           threads.MarkStatDirtied();
        }
        #region IMsgResManager
        IMsgThreadList IMsgResManager.Threads
        {
            get { return threads; }
        }

        public WhatsappThreadList Threads
        {
            get { return threads; }
        }
        #endregion

        #region 属性
        public Int32 MsgCount
        {
            get
            {
                // While the statistics are clean, the cached count is returned without touching
                // the threads.
                if (!threads.StatItem.IsDirtied)
                {
                    return threads.StatItem.Count;
                }

                Int32 count = 0;

                // With dirty statistics, items are summed only when the thread list is
                // synchronized, otherwise the result is 0. Example: two threads holding 3 and 5
                // messages give 8.
                if (threads.SyncState == SyncState.Synchronized)
                {
                    foreach (WhatsappThread thread in threads)
                    {
                        count += thread.Items.Count;
                    }
                }

                return count;
            }
        }
        #endregion

        #region Transaction操作
        public Boolean InTransaction
        {
            get { return transaction.InTransaction; }
        }
        public Int32 BatchCount
        {
            // Commit() passes this same -1 as its batch count.
            get { return -1; }
        }
        public Boolean BeginTransaction()
        {
            // Always returns true; it does not report whether a transaction was already open.
            transaction.Begin();

            return true;
        }

        public void Rollback()
        {
            transaction.Rollback();
        }

        public IAsyncTask Commit()
        {
            return Commit(-1, null, null);
        }

        public IAsyncTask Commit(SyncCompletedHandler callback, Object userState)
        {
            return transaction.Commit(-1, callback, userState);
        }

        public IAsyncTask Commit(Int32 batchCount, SyncCompletedHandler callback, Object userState)
        {
            return transaction.Commit(batchCount, callback, userState);
        }
        #endregion

        #region 其他内部方法
        /// <summary>
        /// Both methods forward to the transaction; thread, list and message saves use the delayed
        /// form.
        /// </summary>
        internal void AddTask(AsyncTask task)
        {
            transaction.AddTask(task);
        }
        internal void AddTaskDelayCommit(AsyncTask task)
        {
            transaction.AddTaskDelayCommit(task);
        }

        public IAsyncTask WaitCommit(SyncCompletedHandler callback, Object userState)
        {
            return transaction.WaitCommit(callback, userState);
        }

        #endregion

        #region 执行task
        private Boolean OnCommiting(AsyncTask task, Object userState)
        {
            // The statistics are marked dirty only when tasks are actually being committed;
            // otherwise the method just returns true.
            if (transaction.CommitingTaskCount > 0)
            {
                return DoCommit(task);
            }

            return true;
        }

        /// <summary>
        /// Dirtying the statistics makes MsgCount recompute after writes; always returns true.
        /// </summary>
        private Boolean DoCommit(AsyncTask task, Object userState = null)
        {
            threads.MarkStatDirtied();
            
            return true;
        }
        #endregion

        #region IMsgResManager Members
        public IAsyncTask ClearAll(bool needLoad, SyncCompletedHandler completed, Object userState)
        {
            // When a load is needed, it is added ahead of ClearWorker so that the worker's
            // synchronized check can see the loaded threads.
            MultiAsyncTask multiTask = new MultiAsyncTask(completed, userState);
            if (needLoad)
            {
                // A load is added only when needLoad is set and the list is not already
                // synchronized.
                if (threads.SyncState != SyncState.Synchronized)
                {
                    multiTask.Add(threads.GetLoadTask(null, null));
                }
            }

            multiTask.Add(new AsyncTask(ClearWorker, null));

            multiTask.Start();

            return multiTask;
        }

        public IAsyncTask ClearAll(SyncCompletedHandler completed, Object userState)
        {
            return ClearAll(true, completed, userState);
        }

        private Boolean ClearWorker(AsyncTask task, Object userState)
        {
            // Returns at once when the list is synchronized, holds no threads and counts no
            // messages.
            if (threads.SyncState == SyncState.Synchronized && threads.Count == 0 && MsgCount == 0)
            {
                //如果连载入都没有或载入后发现没有短信记录
                //则直接返回
                return true;
            }
            // Opens the transaction, clears the in-memory list, queues the device-side clear, then
            // commits. The worker blocks until the commit finishes, and OnClearAll receives the
            // result.
            BeginTransaction();
            threads.Clear();

            transaction.AddTask(new Whatsapp.ClearAllWhatsappTask(this, null, null));

            return task.WaitTaskDone(Commit(OnClearAll, null));
        }

        private void OnClearAll(Object sender, SyncCompletedEventArgs e)
        {
            threads.MarkStatDirtied();

            // On OK the cleared state is accepted, the version bumped and the list marked
            // synchronized; any other result leaves it as LoadError.
            if (e.Result == SyncResult.OK)
            {
                //更新Thread状态
                threads.AcceptChanges();
                threads.IncVersion();
                threads.SyncState = SyncState.Synchronized;
            }
            else
            {
                threads.SyncState = SyncState.LoadError;
            }
        }
        #endregion

        #region IMobilePrepareLoadSync Members

        public IAsyncTask CheckLoad(PurposeOfPrepareLoad purpose, SyncCompletedHandler completed, Object userState)
        {
            // Example: ExportText returns null; any other purpose on a device without
            // SupportFileRelay starts a backup check; with file relay the result is null.
            if (purpose != PurposeOfPrepareLoad.ExportText && !device.BaseDevice.Info.SupportFileRelay)
            {
                IOSBackupCheckLoadTask t = new IOSBackupCheckLoadTask(device, completed, userState);
                t.Start();
                return t;
            }

            return null;
        }

        #endregion

        #region IMobilePrepareSaveSync Members

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, Object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.ImportDevice:
                case PurposeOfPrepareSave.ImportDeviceOverwrite:
                    {
                        // Both import purposes only need the threads loaded; if they already are,
                        // a dummy task built with true is returned.
                        if (threads.SyncState == SyncState.Synchronized)
                        {
                            return new DummyAsyncTask(true, completed, userState);
                        }

                        return threads.Load(completed, userState);
                    }

                case PurposeOfPrepareSave.ImportPackageOverwrite:
                    {
                        // A package overwrite first wipes the existing threads, loading them if
                        // needed.
                        return ClearAll(true, completed, userState);
                    }
            }

            // Any other purpose, ClearAll included, throws with the parameter name "Purpose".
            throw new ArgumentOutOfRangeException("Purpose");
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, Object userState)
        {
            if (purpose != PurposeOfPrepareSave.ClearAll)
            {
                // raw is true when the device lacks file relay and the purpose is not a package
                // overwrite.
                Boolean raw = (!device.BaseDevice.Info.SupportFileRelay) && (purpose != PurposeOfPrepareSave.ImportPackageOverwrite);
                // Without the ATC back door a restore check is always started; with it, a backup
                // check runs only when raw is true, otherwise null is returned.
                if (!device.BaseDevice.Info.HasAtcBackDoor)
                {
                    IOSRestoreCheckSaveTask t = new IOSRestoreCheckSaveTask(device, raw, completed, userState);
                    t.Start();
                    return t;
                }
                else
                {
                    if (raw)
                    {
                        IOSBackupCheckLoadTask t = new IOSBackupCheckLoadTask(device, completed, userState);
                        t.Start();
                        return t;
                    }
                }
            }

            return null;
        }

        #endregion

        #region 属性
        public IOSDevice Device
        {
            get { return device; }
        }

        #endregion

        #region IMobileResLoadWay Members

        public MobileResLoadWays LoadWays
        {
            get
            {
                // Loading may ask the user, use cellular data, or read from an image file.
                return MobileResLoadWays.Ask |
                    MobileResLoadWays.CellularData |
                    MobileResLoadWays.FromImageFile;
            }
        }

        #endregion
    }
}
