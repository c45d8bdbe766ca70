/*
 * Keeps the voicemail items of an iOS device in a list and syncs them with the device's voicemail
 * database. Loading runs as an async task. It clears the list and runs a database-load subtask.
 * Then, under a device resource lock, it reads each record from the database file and adds it as
 * an item, and in repair mode it runs a recovery subtask afterwards. Saving sorts the list by
 * added time, then by id, and bundles each changed item's save task into one task that the owner
 * commits later. The load path sets SyncState to Loading, then to Loaded or LoadFail.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.IOS.VoiceMail;


namespace ZALRELIN.Device.IOS
{
    #region VoicemailList

    sealed internal class VoicemailList : DataItemList<Voicemail, IVoicemail>, IVoicemailList
    {
        /// <summary>
        /// Supplies the device, is passed into every Voicemail and database task, and receives save
        /// tasks for delayed commit.
        /// </summary>
        private VoicemailManager owner;
        private SyncState syncState;

        public VoicemailList(VoicemailManager owner)
        {
            this.owner = owner;
        }

        #region IVoicemailList 成员
        /// <summary>
        /// The new item goes through Add, not ListAdd as in loading, and its record points at
        /// fileName as its local path.
        /// </summary>
        public IVoicemail Add(string fileName, string number, DateTime time, double duration, VoicemailState state)
        {
            Voicemail voicemail = new Voicemail(owner, number, time, duration, state);
            voicemail.Record.LocalPath = fileName;
            this.Add(voicemail);
            return voicemail;
        }

        /// <summary>
        /// Linear scan that returns the first item whose Id equals id, or null when none does.
        /// </summary>
        public Voicemail FindById(long id)
        {
            foreach (Voicemail voicemail in this)
            {
                if (voicemail.Id == id)
                {
                    return voicemail;
                }
            }
            return null;
        }
        #endregion

        #region IVoicemailList 成员


        /// <summary>
        /// Uses object.Equals, so a null id does not throw and gives the first item whose Id is
        /// also null, or null.
        /// </summary>
        public IVoicemail Find(object id)
        {
            foreach (IVoicemail voicemail in this)
            {
                if (object.Equals(voicemail.Id, id))
                {
                    return voicemail;
                }
            }
            return null;
        }

        #endregion

        #region IMobileReadSync Members

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            return this.Load(MobileResLoadWay.Operate, completed, userState);
        }

        public IAsyncTask Load(MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState)
        {
            // Unlike GetLoadTask, this starts the task at once and expects it to be running.
            return this.GetLoadTask(SyncLoadKind.Load, loadWay, completed, userState).Start(ExpectTaskState.Running);
        }

        /// <summary>
        /// Returns an unstarted task so callers can run it inside a larger task.
        /// </summary>
        internal AsyncTask GetLoadTask(SyncCompletedHandler completed, object userState)
        {
            return GetLoadTask(SyncLoadKind.Load, MobileResLoadWay.Operate, completed, userState);
        }

        internal AsyncTask GetLoadTask(SyncLoadKind loadKind, MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState)
        {
            return AsyncTask.NewTask("LoadVoicemail", LoadVoicemail, loadKind, loadWay, completed, userState);
        }

        /// <summary>
        /// Task body; the return value tells the task whether the load succeeded.
        /// </summary>
        bool LoadVoicemail(AsyncTask task, SyncLoadKind loadKind, MobileResLoadWay loadWay)
        {
            Loger.Info("<IOS_Voicemail> OnLoad ");
            bool ok = false;
            this.SyncState = SyncState.Loading;

            IOSDevice device = owner.Device;
            AMDevice baseDevice = device.BaseDevice;
            // SyncRoot stays held for the whole load, subtasks included, so other list users wait
            // for a complete list.
            lock (SyncRoot)
            {
                // Clearing first means a failed load leaves the list empty rather than stale.
                this.ListClear();
                VoicemailDBLoadTask dbLoadTask = new VoicemailDBLoadTask(owner, SyncLoadKind.Load, null, null);

                // The subtask receives all the remaining weight; if it fails, nothing is read and
                // ok stays false.
                if (task.ExecuteTask(dbLoadTask, task.RemainWeight))
                {
                    // The finally block releases this lock even if reading throws. The exception
                    // then skips the state update below, so SyncState stays Loading.
                    baseDevice.BeginLockRes(AMDeviceResKey.Voicemail);
                    try
                    {
                        using (VoicemailDB dbOp = new VoicemailDB(dbLoadTask.VoicemailDBPath, owner.Device.BaseDevice.Info.ProductVersion,false))
                        {
                            IEnumerable<IOSVoicemailRecord> records = dbOp.GetItems();
                            // A null result still counts as success, with zero items.
                            if (records != null)
                            {
                                foreach (IOSVoicemailRecord record in records)
                                {
                                    Voicemail voicemail = new Voicemail(owner, record);
                                    this.ListAdd(voicemail);
                                    voicemail.AcceptChanges();
                                }
                            }
                        }
                        ok = true;
                    }
                    finally
                    {
                        baseDevice.EndLockRes(AMDeviceResKey.Voicemail);
                    }


                    // Recovery runs after the device lock is released but still under SyncRoot,
                    // and its result does not affect ok.
                    if (loadWay.IsInclude(MobileResLoadWay.Repair))
                    {
                        task.ExecuteTask(new VoicemailDBRecoveryTask(owner, dbLoadTask.VoicemailDBPath));
                    }
                }
            }          

            if (ok)
            {
                this.SyncState = SyncState.Loaded;
                Loger.Info("<IOS_Voicemail> OnLoad Count:" + this.Count.ToString());
            }
            else
            {
                this.SyncState = SyncState.LoadFail;
            }
            return ok;
        }
        #endregion

        #region IMobileWriteSync Members

        /// <summary>
        /// Saves without a per-item callback.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler callback, object userStat)
        {
            return this.Save(callback, null, userStat);
        }

        public IAsyncTask Save(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, object userState)
        {
            AsyncTask task = GetSaveTask(completed, itemCallback, userState);
            // The task is not started here; the owner queues it for delayed commit.
            this.owner.AddTaskDelayCommit(task);
            return task;
        }

        public AsyncTask GetSaveTask(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, object userState)
        {
            MultiAsyncTask task = new MultiAsyncTask(completed, userState);

            // Sorts the whole list in place so that changed items get their save tasks in
            // ascending added time.
            this.ListSort(ComparerByTime);
            foreach (var item in this.GetChanges())
            {
                task.Add(item.GetSaveTask(itemCallback, userState));
            }
            return task;
        }

        /// <summary>
        /// For example, with equal AddedTime, ids 7 and 3 order as 3 then 7.
        /// </summary>
        private int ComparerByTime(Voicemail a, Voicemail b)
        {
            int ret = a.AddedTime.CompareTo(b.AddedTime);
            if (ret == 0)
            {
                ret = a.Id.CompareTo(b.Id);
            }
            return ret;
        }

        #endregion

        #region IMobileSync Members

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Incremental | MobileSyncMethods.AllCancel | MobileSyncMethods.Overwrite; }
        }

        public SyncState SyncState
        {
            get { return syncState; }
            set { this.syncState = value; }
        }

        #endregion

        #region IMobileListSync Members



        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Write | MobileSyncSupports.Read; }
        }

        #endregion
    }

    #endregion
}
