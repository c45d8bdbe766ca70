/*
 * Holds the messages of one LineThread. When built from the manager alone, it is flagged as
 * holding all messages and has no owning thread. New messages get a per-list sequence number and
 * the next id from the manager's shared counter. Saving gathers each changed message's save task
 * into one task queued on the manager's transaction, and read/write support follows the device's
 * air-traffic flag.
 */
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Line;
using ZALRELIN.Device;
using System;
using ZALRELIN.Device.Base;
using ZALRELIN.Device;
using System.Collections.Generic;

namespace ZALRELIN.Device.IOS
{
    internal class LineMsgItemList : BaseMsgItemList<LineMsgItem, ILineMsgItem>, ILineMsgItemList
    {
        private LineManager smsManager;
        private LineThread owner;
        /// <summary>
        /// Counts messages added through this list. It is pre-incremented, so the first one gets 1.
        /// </summary>
        private int autoId;
        
        private bool isLoadAll;

        internal LineMsgItemList(LineThread thread)
        {
            this.owner = thread;
            this.smsManager = thread.Owner;
            this.isLoadAll = false;
        }

        /// <summary>
        /// Leaves owner null, so SyncSupports reports Read only. The Add methods rely on owner to
        /// build items and reach maxMsgId.
        /// </summary>
        internal LineMsgItemList(LineManager smsManager)
        {
            this.smsManager = smsManager;
            this.isLoadAll = true;
        }

        /// <summary>
        /// Loading does nothing here and reports success.
        /// </summary>
        protected override bool OnLoad(AsyncTask task, object userState)
        {
            return true;
        }

        #region ILineMsgItemList Members

        ILineMsgItem ILineMsgItemList.Find(int id)
        {
            return this.Find(id);
        }

        public LineMsgItem Find(int id)
        {
            // Linear scan by Id that returns the first match, or null.
            foreach (LineMsgItem dataItem in this)
            {
                if (dataItem.Id == id)
                {
                    return dataItem;
                }
            }

            return null;
        }
        #endregion

        public override AsyncTask GetSaveTask(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCallback, object userState)
        {
            MultiAsyncTask task = new MultiAsyncTask(allCompleted, userState);
            // Only changed messages contribute; with none, the MultiAsyncTask stays empty.
            foreach (LineMsgItem item in this.GetChanges())
            {
                task.Add(item.GetSaveTask(itemCallback, userState));
            }
            // The children come from GetSaveTask, which does not queue them, so only the combined
            // task is queued on the manager.
            this.smsManager.AddTaskDelayCommit(task);
            return task;
        }

        /// <summary>
        /// modifytime replaces the creation time. E.g., with maxMsgId at 41, the new item gets Id
        /// 42 and maxMsgId becomes 42.
        /// </summary>
        public LineMsgItem Add(string chatid, DateTime modifytime, string msg, int type, string sender)
        {
            LineMsgItem item = new LineMsgItem(owner,sender,msg);
            item.Record.time = modifytime;
            item.autoid = ++this.autoId;
            item.Id = ++this.owner.Owner.maxMsgId;
            this.Add(item);
            return item;
        }

        public IMsgItem Add(string number, string body)
        {
            LineMsgItem item = new LineMsgItem(owner, number, body);
            item.autoid = ++this.autoId;
            item.Id = ++this.owner.Owner.maxMsgId;
            this.Add(item);
            return item;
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
                // Write is offered only when the list has a thread and the device supports air
                // traffic.
                if (owner != null && this.owner.Owner.Device.BaseDevice.Info.SupportAirTraffic)
                {
                    return MobileSyncSupports.Read | MobileSyncSupports.Write;
                }
                return MobileSyncSupports.Read;
            }
        }

        public LineThread Owner
        {
            get
            {
                return this.owner;
            }
        }

        #region IMsgItemList Members

        bool IMobileList<IMsgItem>.Remove(IMsgItem item)
        {
            return base.Remove(item);
        }

        IMsgItem IMobileList<IMsgItem>.this[int index]
        {
            get { return base[index]; }
        }
        #endregion

        /// <summary>
        /// True only for the list built from the manager.
        /// </summary>
        public bool LoadAllMsg
        {
            get
            {
                return this.isLoadAll;
            }
        }

    }
}
