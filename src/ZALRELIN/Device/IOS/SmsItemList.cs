/*
 * Holds SMS messages either for one thread or, on the manager, across all threads; the constructor
 * used decides which, and Owner, LoadAllMsg and the reported sync support follow from that. New
 * messages take their Id from the manager's shared counter. Saves are built per changed message,
 * in time order.
 */
using System.Collections.Generic;
using ZALRELIN.Device.IOS.SMS;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
    internal class SmsItemList : BaseSmsItemList<SmsItem, ISmsItem>, ISmsItemList, IMsgItemList, IMobileList<IMsgItem>
    {
        private SMSManager smsManager;
        private SmsThread owner;
        /// <summary>
        /// Per-list counter for autoid, starting at 0 so the first message added gets 1; it is
        /// separate from the manager-wide Id.
        /// </summary>
        private int autoId = 0;
        private bool isLoadAll = false;

        #region 构造函数
        internal SmsItemList(SmsThread thread)
        {
            this.owner = thread;
            this.smsManager = thread.Owner;
            this.isLoadAll = false;
        }

        internal SmsItemList(SMSManager smsManager)
        {
            this.smsManager = smsManager;
            this.isLoadAll = true;
        }
        #endregion

        #region 实现的抽象方法
        public override ZALRELIN.Device.AsyncTask GetLoadTask(ZALRELIN.Device.MobileResLoadWay loadWay, ZALRELIN.Device.SyncCompletedHandler callback, object userState)
        {
            // Always loads with SyncLoadKind.Touched.
            return new LoadSMSItemListTask(this, SyncLoadKind.Touched, callback, userState);
        }

        public override ZALRELIN.Device.AsyncTask GetSaveTask(ZALRELIN.Device.SyncCompletedHandler allCompleted, ZALRELIN.Device.SyncItemCompletedHandler itemCallback, object userState)
        {
            // The list is sorted by time first, so the per-item save tasks are added in that
            // order; the combined task is returned without being started.
            MultiAsyncTask task = new MultiAsyncTask(allCompleted, userState);
            this.ListSort(this.TimeComparer);
            foreach (SmsItem item in this.GetChanges())
            {
                task.Add(item.GetSaveTask(itemCallback, userState));
            }
            // Not queued here: the thread's save task holds it and is the one queued for the
            // commit (queued twice, each message would be written twice).
            return task;
        }

        /// <summary>
        /// 在父SmsThread中添加一条新的短信
        /// </summary>
        /// <param name="smsType">短信类型</param>
        /// <param name="number">对方的号码</param>
        /// <param name="body">短信的内容</param>
        public ZALRELIN.Device.ISmsItem Add(ZALRELIN.Device.SmsType smsType, string number, string body)
        {
            // Needs an owning thread, because the Id is reached through owner.Owner. Example: with
            // maxMsgId at 41 the new message gets Id 42, and if this method already added two
            // messages to this list, autoid 3.
            SmsItem item = new SmsItem(this.owner, number, body, smsType);
            item.autoid = ++this.autoId;
            item.Id = ++this.owner.Owner.maxMsgId;
            this.Add(item);
            return item;
        }
        #endregion

        #region IMobileListSync 成员
        public override MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.WriteSync | MobileSyncMethods.ReadSync | MobileSyncMethods.WayReadSync; }
        }
        public override MobileSyncSupports SyncSupports
        {
            get
            {
                // AirTraffic sync is reported only for a per-thread list on a device that supports
                // it; the manager-wide list always reports Normal.
                if (this.owner != null && this.owner.Owner.Device.BaseDevice.Info.SupportAirTraffic)
                {
                    return MobileSyncSupports.All;
                }
                else
                {
                    return MobileSyncSupports.Normal;
                }
            }
        }
        #endregion

        #region Properties
        public SmsThread Owner
        {
            get
            {
                return this.owner;
            }
        }

        /// <summary>
        /// The manager of the messages; the manager-wide list has it without an owning thread.
        /// </summary>
        public SMSManager Manager
        {
            get
            {
                return this.smsManager;
            }
        }

        public bool LoadAllMsg
        {
            get
            {
                return this.isLoadAll;
            }
        }
        #endregion


        ZALRELIN.Device.ISmsItem ZALRELIN.Device.ISmsItemList.Find(int id)
        {
            return this.Find(id);
        }

        ZALRELIN.Device.ISmsItem ZALRELIN.Device.ISmsItemList.this[int index]
        {
            get
            {
                return this[index];
            }
        }

        ZALRELIN.Device.IMsgItem ZALRELIN.Device.IMsgItemList.Add(string number, string body)
        {
            return this.Add(number, body);
        }

        bool IMobileList<ZALRELIN.Device.IMsgItem>.Remove(ZALRELIN.Device.IMsgItem item)
        {
            return this.Remove(item);
        }

        ZALRELIN.Device.IMsgItem IMobileList<ZALRELIN.Device.IMsgItem>.this[int index]
        {
            get { return this[index]; }
        }
    }
}
