/*
 * Holds the messages of one WhatsApp thread. Adding a message takes the next id from the manager's
 * shared maxMsgId counter. Saving sorts the list by time, collects a save task for each changed
 * message into one MultiAsyncTask, and queues it on the manager for delayed commit. OnLoad reports
 * success without reading anything. Which sync features are reported depends on the device's
 * air-traffic support.
 */
using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.IOS
{
    internal class WhatsappMsgItemList : Base.BaseMsgItemList<WhatsappMsgItem, IWhatsappMsgItem>,
                                               IWhatsappMsgItemList
    {
        #region 成员变量
        private WhatsappManager smsManager;
        private WhatsappThread owner;
        #endregion
        #region 构造函数
        internal WhatsappMsgItemList(WhatsappThread thread)
        {
            owner = thread;
        }

        /// <summary>
        /// A list built this way has a null owner; Add and GetSaveTask dereference owner and need
        /// the thread constructor.
        /// </summary>
        internal WhatsappMsgItemList(WhatsappManager smsManager)
        {
            this.smsManager = smsManager;
        }
        #endregion

        #region DataItemList override methods

        protected override Boolean OnLoad(AsyncTask task, Object userState)
        {
            return true;
        }

        #endregion

        #region IWhatsappMsgItemList Members

        IWhatsappMsgItem IWhatsappMsgItemList.Find(int id)
        {
            return Find(id);
        }
        /// <summary>
        /// Linear scan that returns the first message with a matching Id, or null.
        /// </summary>
        public WhatsappMsgItem Find(Int32 id)
        {
            foreach (WhatsappMsgItem sms in this)
            {
                if (sms.Id == id)
                {
                    return sms;
                }
            }

            return null;
        }
        #endregion
        public override AsyncTask GetSaveTask(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCallback, Object userState)
        {
            MultiAsyncTask task = new MultiAsyncTask(allCompleted, userState);

            // Sorting by TimeComparer first means the changed messages are gathered, and their
            // tasks added, in time order.
            ListSort(TimeComparer);

            foreach (WhatsappMsgItem item in GetChanges())
            {
                task.Add(item.GetSaveTask(itemCallback, userState));
            }

            owner.Owner.AddTaskDelayCommit(task);

            return task;
        }

        public IMsgItem Add(string number, string body)
        {
            WhatsappMsgItem smsItem = new WhatsappMsgItem(owner, number, body);
            
            // Example: with maxMsgId at 41, the new message gets 42 and the counter stays at 42
            // for the next Add in any thread.
            smsItem.Id = ++owner.Owner.maxMsgId;

            Add(smsItem);

            return smsItem;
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
                // Async | Update only when the list has an owner thread and the device reports
                // SupportAirTraffic; otherwise Async alone.
                if (owner != null && owner.Owner.Device.BaseDevice.Info.SupportAirTraffic)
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
        #region 属性

        /// <summary>
        /// 消息列表的所有者
        /// </summary>
        public WhatsappThread Owner
        {
            get { return owner; }
        }
        #endregion


        #region IMobileList Members

        bool IMobileList<IMsgItem>.Remove(IMsgItem item)
        {
            return base.Remove(item);
        }

        IMsgItem IMobileList<IMsgItem>.this[int index]
        {
            get { return this[index]; }
        }

        #endregion
    }
}
