using System;
using ZALRELIN.Device.IOS;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Messages of one chat thread. Messages sort by time and are removed through the message
    /// interface.
    /// </summary>
    public abstract class BaseMsgItemList<T, TI> : DataItemList<T, TI>
        where T : class, TI, IBaseMsgItem, IMsgItem
        where TI : class
    {
        private SyncState syncState;

        /// <summary>
        /// Task that saves the changed messages.
        /// </summary>
        public abstract AsyncTask GetSaveTask(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, object userState);

        /// <summary>
        /// Work of loading the messages of the thread; they are read together with their thread,
        /// so the lists only report the outcome.
        /// </summary>
        protected abstract bool OnLoad(AsyncTask task, object userState);

        public abstract MobileSyncMethods SupportSyncMethods { get; }

        public abstract MobileSyncSupports SyncSupports { get; }

        /// <summary>
        /// Whether the messages match the store.
        /// </summary>
        public SyncState SyncState
        {
            get { return syncState; }
            set { syncState = value; }
        }

        /// <summary>
        /// Orders messages by time, oldest first.
        /// </summary>
        protected int TimeComparer(T x, T y)
        {
            return DateTime.Compare(x.MsgRecord.time, y.MsgRecord.time);
        }

        /// <summary>
        /// Removes the message when it belongs to this list; false for any other object.
        /// </summary>
        public bool Remove(IMsgItem item)
        {
            T message = item as T;
            if (message == null)
            {
                return false;
            }
            return base.Remove(message);
        }
    }
}
