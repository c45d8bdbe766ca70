/*
 * Lists Kik messages, either for one thread or, with the second constructor, across the whole
 * manager. Both kinds keep the manager, which they use to queue save tasks for delayed commit.
 * Only the per-thread kind has an owning thread, which Add and the DelayCommit capability need.
 * New messages get a list-local autoid and a manager-wide Id.
 */
namespace ZALRELIN.Device.IOS
{
    using System;
    using System.Collections.Generic;
    using ZALRELIN.Device;
    using ZALRELIN.Device.Base;
    using ZALRELIN.Device.IOS.Kik;

    internal class KikMsgItemList : BaseMsgItemList<KikMsgItem, IKikMsgItem>, IKikMsgItemList
    {
        private KikManager smsManager;

        private KikThread owner;

        private int autoId;

        private bool isLoadAll;

        /// <summary>
        /// Per-thread list: isLoadAll is false, and the owning thread supplies the manager.
        /// </summary>
        internal KikMsgItemList(KikThread thread)
        {
            this.owner = thread;
            this.smsManager = thread.Owner;
            this.isLoadAll = false;
        }

        /// <summary>
        /// Manager-wide list: there is no owning thread, so owner stays null and isLoadAll is true.
        /// </summary>
        internal KikMsgItemList(KikManager smsManager)
        {
            this.smsManager = smsManager;
            this.isLoadAll = true;
        }

        /// <summary>
        /// Reports success without reading anything.
        /// </summary>
        protected override bool OnLoad(AsyncTask task, Object userState)
        {
            return true;
        }

        public override AsyncTask GetSaveTask(SyncCompletedHandler allCompleted,
            SyncItemCompletedHandler itemCallback, Object userState)
        {
            // Gathers one save task per changed message into a composite that carries the caller's
            // overall callback.
            MultiAsyncTask result = new MultiAsyncTask(allCompleted, userState);

            foreach (KikMsgItem item in this.GetChanges())
            {
                result.Add(item.GetSaveTask(itemCallback, userState));
            }

            // This uses the manager, which is set for both kinds of list.
            this.smsManager.AddTaskDelayCommit(result);

            return result;
        }

        /// <summary>
        /// Linear scan that returns the first message with a matching Id, or null.
        /// </summary>
        public IKikMsgItem Find(int id)
        {
            foreach (var item in this)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }
            return null;
        }

        public IMsgItem Add(string number, string body)
        {
            // Needs an owning thread: the new message is bound to it, and its id comes from that
            // thread's manager.
            var result = new KikMsgItem(this.owner, number, body);

            // autoid counts per list from 1. Id is manager-wide: with maxMsgId at 40, the new
            // message gets 41 and the mark becomes 41.
            result.autoid = ++this.autoId;
            result.Id = ++this.owner.Owner.maxMsgId;

            this.Add(result);

            return result;
        }

        public override MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Auto | MobileSyncMethods.Manual; }
        }

        public override MobileSyncSupports SyncSupports
        {
            get
            {
                // The manager-wide list has no owner, so it reports Async only.
                return (owner != null && owner.Owner.Device.BaseDevice.Info.SupportAirTraffic) ?
                    (MobileSyncSupports.Async | MobileSyncSupports.DelayCommit) : MobileSyncSupports.Async;
            }
        }

        public KikThread Owner
        {
            get { return this.owner; }
        }

        public bool LoadAllMsg
        {
            get { return this.isLoadAll; }
        }

        bool IMobileList<IMsgItem>.Remove(IMsgItem item)
        {
            return this.Remove(item);
        }

        IMsgItem IMobileList<IMsgItem>.this[int index]
        {
            get { return this[index]; }
        }
    }
}
