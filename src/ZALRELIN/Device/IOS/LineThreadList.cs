/*
 * Holds all Line chat threads of the manager. LoadLineThreadListTask loads the threads and
 * LoadLineStatTask loads the statistics. Saving sorts the list by time and queues one task, made
 * of each changed thread's save task, on the manager's transaction. New threads get a per-list
 * sequence number and the next id from the manager's maxThreadId.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System;
using System.Data.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Line;

namespace ZALRELIN.Device.IOS
{
    internal class LineThreadList : BaseMsgThreadList<LineThread, ILineThread>, ILineThreadList
    {
        private LineManager owner;
        /// <summary>
        /// Pre-incremented in Add, so the first new thread gets 1.
        /// </summary>
        private int autoid;

        internal LineThreadList(LineManager owner)
        {
            this.owner = owner;
        }

        public override AsyncTask GetLoadTask(MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState)
        {
            return new LoadLineThreadListTask(this, loadWay, completed, userState);
        }

        public override AsyncTask GetLoadStatTask(SyncCompletedHandler completed, object userState)
        {
            return new LoadLineStatTask(this, false, completed, userState);
        }

        public override AsyncTask GetSaveTask(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, object userState)
        {
            MultiAsyncTask task = new MultiAsyncTask(completed, userState);
            // Sorts the list in place with TimeComparer before the changed threads are collected.
            this.ListSort(TimeComparer);
            foreach (LineThread thread in this.GetChanges())
            {
                task.Add(thread.GetSaveTask(itemCallback, userState));
            }
            // Child tasks come from LineThread.GetSaveTask, which does not queue them, so only
            // this combined task goes to the transaction.
            this.owner.AddTaskDelayCommit(task);
            return task;
        }


        #region ILineThreadList Members

        ILineThread ILineThreadList.Find(int id)
        {
            return this.Find(id);
        }

        /// <summary>
        /// Linear scan that returns the first thread with a matching Id, or null.
        /// </summary>
        public LineThread Find(int id)
        {
            foreach (LineThread dataItem in this)
            {
                if (dataItem.Id == id)
                {
                    return dataItem;
                }
            }

            return null;
        }

        #endregion

        #region IMsgThreadList Members

        IMsgThread IMsgThreadList.Find(string[] numbers)
        {
            return base.Find(numbers);
        }

        /// <summary>
        /// E.g., with maxThreadId at 7, the new thread gets Id 8 and maxThreadId becomes 8.
        /// lastTime becomes the thread's Time.
        /// </summary>
        public IMsgThread Add(string[] numbers, DateTime lastTime)
        {
            LineThread thread = new LineThread(this.owner);
            thread.autoid = ++this.autoid;
            thread.Id = ++owner.maxThreadId;
            thread.Time = lastTime;
            this.ListAdd(thread);
            return thread;
        }

        #endregion

        public LineManager Owner
        {
            get
            {
                return this.owner;
            }
        }

        public override MobileSyncMethods SupportSyncMethods
        {
            get 
            {
                return MobileSyncMethods.RandomAccess | MobileSyncMethods.Sequential | MobileSyncMethods.FormFile;
            }
        }

        public override MobileSyncSupports SyncSupports
        {
            get 
            {
                // Same rule as the message list: write support needs a manager and a device that
                // supports air traffic.
                if (owner != null && owner.Device.BaseDevice.Info.SupportAirTraffic)
                {
                    return MobileSyncSupports.Read | MobileSyncSupports.Write;
                }
                return MobileSyncSupports.Read;
            }
        }

        #region IMsgThreadList Members

        bool IMobileList<IMsgThread>.Remove(IMsgThread item)
        {
            return base.Remove(item);
        }

        IMsgThread IMobileList<IMsgThread>.this[int index]
        {
            get { return base[index]; }
        }
        #endregion
    }
}
