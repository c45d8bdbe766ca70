/*
 * Lists the Kik threads of one manager and produces their load, statistics and save tasks. Saving
 * sorts the list by time first, then queues one composite of changed-thread tasks on the manager
 * for delayed commit. New threads get a list-local autoid and an id from the manager's
 * maxThreadId, and are added with ListAdd.
 */
namespace ZALRELIN.Device.IOS
{
    using System;
    using System.Collections.Generic;
    using ZALRELIN.Device;
    using ZALRELIN.Device.Base;
    using ZALRELIN.Device.IOS.Kik;

    internal class KikThreadList : BaseMsgThreadList<KikThread, IKikThread>, IKikThreadList
    {
        private KikManager owner;

        private int autoid;

        internal KikThreadList(KikManager owner)
        {
            this.owner = owner;
        }

        public override AsyncTask GetLoadTask(MobileResLoadWay loadWay, SyncCompletedHandler completed, Object userState)
        {
            return new LoadKikThreadListTask(this, loadWay, completed, userState);
        }

        public override AsyncTask GetLoadStatTask(SyncCompletedHandler completed, Object userState)
        {
            return new LoadKikStatTask(this, false, completed, userState);
        }

        public override AsyncTask GetSaveTask(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, Object userState)
        {
            MultiAsyncTask result = new MultiAsyncTask(completed, userState);

            // The sort comes first, so the save tasks are added in TimeComparer order.
            this.ListSort(this.TimeComparer);

            foreach (KikThread thread in this.GetChanges())
            {
                result.Add(thread.GetSaveTask(itemCallback, userState));
            }

            this.owner.AddTaskDelayCommit(result);

            return result;
        }

        IKikThread IKikThreadList.Find(int id)
        {
            return this.Find(id);
        }

        /// <summary>
        /// Linear scan that returns the first thread with that Id, or null when none matches.
        /// </summary>
        public KikThread Find(int id)
        {
            foreach (KikThread thread in this)
            {
                if (thread.Id == id)
                {
                    return thread;
                }
            }

            return null;
        }

        public IMsgThread Add(string[] numbers, DateTime lastTime)
        {
            KikThread item = new KikThread(this.owner);
            // autoid counts per list. Id continues from maxThreadId: a mark of 9 gives this thread
            // 10.
            item.autoid = ++this.autoid;
            item.Id = ++this.owner.maxThreadId;
            // The whole numbers array is handed to the record's numberInfos in a single Add call.
            item.Record.numberInfos.Add(numbers);
            item.Time = lastTime;

            this.ListAdd(item);

            return item;
        }

        public KikManager Owner
        {
            get { return this.owner; }
        }

        public override MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Auto | MobileSyncMethods.Manual; }
        }

        public override MobileSyncSupports SyncSupports
        {
            get
            {
                return (owner != null && owner.Device.BaseDevice.Info.SupportAirTraffic) ?
                    (MobileSyncSupports.Async | MobileSyncSupports.DelayCommit) : MobileSyncSupports.Async;
            }
        }

        /// <summary>
        /// Delegates to a Find overload that takes string[], not the id lookup above.
        /// </summary>
        IMsgThread IMsgThreadList.Find(String[] numbers)
        {
            return this.Find(numbers);
        }

        bool IMobileList<IMsgThread>.Remove(IMsgThread item)
        {
            return this.Remove(item);
        }

        IMsgThread IMobileList<IMsgThread>.this[int index]
        {
            get { return this[index]; }
        }
    }
}
