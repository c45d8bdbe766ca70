/*
 * Holds the reminders read from an iOS device and moves them between the device databases and the
 * in-memory list. Loading runs as an async task. It clears the list under SyncRoot and runs a
 * RemindersDBLoadTask, whose paths it then reads. While the device's reminders resource is locked,
 * it reads records from the newer local and iCloud databases or falls back to the older single
 * database. SyncState records whether the load succeeded. Saving puts the changed items, sorted by
 * added time, into one MultiAsyncTask that is queued on the owning manager's transaction and not
 * started.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Reminders;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    class ReminderList : DataItemList<Reminder, IReminder>, IReminderList
    {
        ReminderManager owner;
        /// <summary>
        /// Read and written through SyncState. LoadReminders moves it through Waitting to Synced or
        /// Unknown, and the manager also sets it.
        /// </summary>
        SyncState syncState;

        public ReminderList(ReminderManager owner)
        {
            this.owner = owner;
        }

        #region IReminderList members
        /// <summary>
        /// The new item goes in through base.Add, while loaded records go in through ListAdd
        /// followed by AcceptChanges.
        /// </summary>
        public IReminder Add(string title, DateTime dueTime)
        {
            Reminder newItem = new Reminder(this.owner, title, dueTime);
            base.Add(newItem);
            return newItem;
        }

        /// <summary>
        /// A linear scan that returns the first reminder whose Id matches, or null when none does.
        /// </summary>
        public IReminder Find(int id)
        {
            using (IEnumerator<IReminder> enumerator = this.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    IReminder reminder = enumerator.Current;
                    if (reminder.Id == id)
                        return reminder;
                }
            }
            return null;
        }
        #endregion

        #region IMobileSync Members
        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Normal; }
        }

        public SyncState SyncState
        {
            get { return this.syncState; }
            set { this.syncState = value; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Unidirectional; }
        }
        #endregion

        #region IMobileReadSync members
        /// <summary>
        /// Both Load overloads build a full-load task and start it at once, unlike Save, which only
        /// queues its task.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = GetLoadTask(SyncLoadKind.FullLoad, MobileResLoadWay.Default, completed, userState);
            task.Start();
            return task;
        }

        public IAsyncTask Load(MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = GetLoadTask(SyncLoadKind.FullLoad, loadWay, completed, userState);
            task.Start();
            return task;
        }

        internal AsyncTask GetLoadTask(SyncCompletedHandler completed, object userState)
        {
            return this.GetLoadTask(SyncLoadKind.FullLoad, MobileResLoadWay.Default, completed, userState);
        }

        internal AsyncTask GetLoadTask(SyncLoadKind loadKind, MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState)
        {
            return AsyncTask.NewTask<SyncLoadKind, MobileResLoadWay>("LoadReminders", LoadReminders, loadKind, loadWay, completed, userState);
        }

        /// <summary>
        /// Returns true only when at least one database read gives a non-null record set, and the
        /// same value picks the final SyncState.
        /// </summary>
        private bool LoadReminders(AsyncTask task, SyncLoadKind loadKind, MobileResLoadWay loadWay)
        {
            Loger.Info("<IOS_Reminder> LoadReminders");
            bool done = false;
            this.SyncState = SyncState.Waitting;

            AMDevice lockResDevice = this.owner.Device.BaseDevice;
            lock (this.SyncRoot)
            {
                // Clearing first means a failed or partial load leaves the list empty or partly
                // filled, never holding the previous contents.
                this.ListClear();

                RemindersDBLoadTask loadDBTask = new RemindersDBLoadTask(owner, loadKind, null, null);
                if (task.ExecuteTask(loadDBTask, task.RemainWeight))
                {
                    // The reminders resource lock covers only the database reads, and the finally
                    // block releases it even if a read throws.
                    lockResDevice.BeginLockRes(AMDeviceResKey.RmindersAll);
                    try
                    {
                        //从ios13开始备忘录数据库细分为Local与iCLoud
                        var systemVersion = owner.Device.BaseDevice.Info.ProductVersion;
                        // The split databases are tried only on major version 13 or later and only
                        // when the local path is set. An iCloud path with an empty local path
                        // skips both and goes to the older database.
                        if (systemVersion.Major >= 13 && !string.IsNullOrEmpty(loadDBTask.ReminidersDB13LocalPath))
                        {
                            #region 加载local
                            if (!string.IsNullOrEmpty(loadDBTask.ReminidersDB13LocalPath) && File.Exists(loadDBTask.ReminidersDB13LocalPath))
                            {
                                using (ReminderDB reminderDB = new ReminderDB(loadDBTask.ReminidersDB13LocalPath, systemVersion))// 从 DB 读取数据
                                {
                                    IEnumerable<BaseIOSReminderRecord> records = reminderDB.GetItems(true);

                                    if (records != null)
                                    {
                                        foreach (BaseIOSReminderRecord record in records)
                                        {
                                            Reminder item = new Reminder(owner, record);
                                            this.ListAdd(item);
                                            // Accepting changes right after adding makes the
                                            // loaded record the item's baseline, so a plain load
                                            // is not held as pending edits.
                                            item.AcceptChanges();
                                        }

                                        done = true;
                                    }
                                }
                            }
                            #endregion

                            #region 加载iCloud
                            if (!string.IsNullOrEmpty(loadDBTask.ReminidersDB13iCloudPath) && File.Exists(loadDBTask.ReminidersDB13iCloudPath))
                            {
                                using (ReminderDB reminderDB = new ReminderDB(loadDBTask.ReminidersDB13iCloudPath, systemVersion))// 从 DB 读取数据
                                {
                                    IEnumerable<BaseIOSReminderRecord> records = reminderDB.GetItems(true);

                                    if (records != null)
                                    {
                                        foreach (BaseIOSReminderRecord record in records)
                                        {
                                            Reminder item = new Reminder(owner, record);
                                            this.ListAdd(item);
                                            item.AcceptChanges();
                                        }

                                        done = true;
                                    }
                                }
                            }
                            #endregion
                        }

                        // Count is zero here in two cases. On older versions the list was just
                        // cleared. Otherwise both newer databases were missing or empty. For
                        // example, an iOS 13 device whose local and iCloud files exist but hold no
                        // rows still ends up reading RemindersDBPath.
                        if (Count <= 0)
                        {
                            #region 加载非ins13
                            using (ReminderDB reminderDB = new ReminderDB(loadDBTask.RemindersDBPath, systemVersion))// 从 DB 读取数据
                            {
                                IEnumerable<BaseIOSReminderRecord> records = reminderDB.GetItems(false);

                                if (records != null)
                                {
                                    foreach (BaseIOSReminderRecord record in records)
                                    {
                                        Reminder item = new Reminder(owner, record);
                                        this.ListAdd(item);
                                        item.AcceptChanges();
                                    }

                                    done = true;
                                }
                            }
                            #endregion
                        }



                    }
                    finally
                    {
                        lockResDevice.EndLockRes(AMDeviceResKey.RmindersAll);
                    }


                    // Recovery runs after the resource lock is released but still inside SyncRoot,
                    // and its result does not affect done.
                    if ((loadWay & MobileResLoadWay.Recovery) == MobileResLoadWay.Recovery)
                    {
                        task.ExecuteTask(new ReminderDBRecoveryTask(owner, loadDBTask.RemindersDBPath));
                    }
                }
            }

            if (done)
            {
                this.SyncState = SyncState.Synced;
                Loger.Info("<IOS_Reminder> LoadReminders count:" + this.Count.ToString());
            }
            else
            {
                this.SyncState = SyncState.Unknown;
            }
            return done;
        }

        #endregion

        #region IMobileWriteSync members
        public IAsyncTask Save(SyncCompletedHandler callback, object userStat)
        {
            return Save(callback, null, userStat);
        }

        public IAsyncTask Save(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, object userState)
        {
            AsyncTask task = GetSaveTask(completed, itemCallback, userState);
            owner.AddTaskDelayCommit(task);
            return task;
        }

        /// <summary>
        /// The list itself is sorted before changes are collected, so the item save tasks are added
        /// oldest first.
        /// </summary>
        public AsyncTask GetSaveTask(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, object userState)
        {
            MultiAsyncTask task = new MultiAsyncTask(completed, userState);

            ListSort(this.ComparerByTime);
            foreach (Reminder item in GetChanges())
            {
                task.Add(item.GetSaveTask(itemCallback, userState));
            }

            return task;
        }

        /// <summary>
        /// Orders by AddedTime, then by Id when the times tie. Two reminders added at the same
        /// moment with ids 7 and 3 are saved as 3, then 7.
        /// </summary>
        private int ComparerByTime(Reminder a, Reminder b)
        {
            int result = a.AddedTime.CompareTo(b.AddedTime);
            if (result == 0) result = a.Id.CompareTo(b.Id);
            return result;
        }
        #endregion
    }
}
