/*
 * Holds the WhatsApp threads for one manager and supplies the tasks that load threads, load
 * statistics and save. Saving sorts the threads by time and gathers each changed thread's combined
 * save task into one MultiAsyncTask, which is queued on the manager for delayed commit. OnSave
 * itself does no work and returns true. New threads take their ids from the manager's maxThreadId
 * counter. Lookup by id is a linear scan, while lookup by numbers goes to the base Find.
 */
using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.IOS
{
    internal class WhatsappThreadList : Base.BaseMsgThreadList<WhatsappThread, IWhatsappThread>,
                                              IWhatsappThreadList
    {
      
        private WhatsappManager owner;

        internal WhatsappThreadList(WhatsappManager owner)
        {
            this.owner = owner;
        }

        public override AsyncTask GetLoadTask(MobileResLoadWay loadWay, SyncCompletedHandler completed, Object userState)
        {
            return new Whatsapp.LoadWhatsappThreadListTask(this, loadWay, completed, userState);
        }

        public override AsyncTask GetLoadStatTask(SyncCompletedHandler completed, Object userState)
        {
            return new Whatsapp.LoadWhatsappStatTask(this, false, completed, userState);
        }

        public override AsyncTask GetSaveTask(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, object userState)
        {
            MultiAsyncTask task = new MultiAsyncTask(completed, userState);

            // Sorting first makes the thread tasks follow time order.
            ListSort(TimeComparer);

            // Only threads returned by GetChanges are saved, including those promoted to modified
            // by message changes.
            foreach (WhatsappThread thread in GetChanges())
            {
                task.Add(thread.GetSaveTask(itemCallback, userState));
            }

            owner.AddTaskDelayCommit(task);

            return task;
        }
        protected override Boolean OnSave(AsyncTask task, Object userState)
        {
            return true;
        }

        

        /// <summary>
        /// Returns the first thread whose Id matches, or null.
        /// </summary>
        public IWhatsappThread Find(Int32 id)
        {
            foreach (WhatsappThread thread in this)
            {
                if (thread.Id == id)
                {
                    return thread;
                }
            }

            return null;
        }
        public IMsgThread Add(String[] numbers, DateTime lastTime)
        {
            WhatsappThread newThread = new WhatsappThread(owner);
            // Example: with maxThreadId at 8, the new thread gets id 9 and the counter becomes 9.
            newThread.Id = ++owner.maxThreadId;
            // The given numbers are stored in the record's numberInfos, where number-based lookups
            // can find them.
            newThread.Record.numberInfos.Add(numbers);
            
            // The supplied time becomes the thread's time, which TimeComparer uses when sorting
            // before a save.
            newThread.Time = lastTime;
            ListAdd(newThread);
            return newThread;
        }

        public WhatsappManager Owner
        {
            get { return owner; }
        }

        public override MobileSyncMethods SupportSyncMethods
        {
            get
            {
                return MobileSyncMethods.Iterate |
                        MobileSyncMethods.Update |
                        MobileSyncMethods.NewAdd;
            }
        }

        public override MobileSyncSupports SyncSupports
        {
            get
            {
                // Async | Update only when there is an owner and its device reports
                // SupportAirTraffic; otherwise Async alone.
                if (owner != null && owner.Device.BaseDevice.Info.SupportAirTraffic)
                {
                    return MobileSyncSupports.Async |
                        MobileSyncSupports.Update;
                }
                else
                {
                    return MobileSyncSupports.Async;
                }
            }
        }

        #region IMsgThreadList Members

        /// <summary>
        /// Matching by numbers is done by the base list's Find.
        /// </summary>
        IMsgThread IMsgThreadList.Find(string[] numbers)
        {
            return base.Find(numbers);
        }

        #endregion

        #region IMobileList<IMsgThread> Members

        bool IMobileList<IMsgThread>.Remove(IMsgThread item)
        {
            return base.Remove(item);
        }

        IMsgThread IMobileList<IMsgThread>.this[int index]
        {
            get { return this[index]; }
        }

        #endregion
    }
}
