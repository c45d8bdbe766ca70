using System;
using ZALRELIN.Device.IOS;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Messages of a text message thread (or of the device). Messages sort by time and are found
    /// by id.
    /// </summary>
    public abstract class BaseSmsItemList<T, TI> : DataItemList<T, TI>
        where T : class, TI, ISmsItem
        where TI : class
    {
        private SyncState syncState;

        /// <summary>Task that loads the messages the given way.</summary>
        public abstract AsyncTask GetLoadTask(MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState);

        /// <summary>Task that saves the changed messages.</summary>
        public abstract AsyncTask GetSaveTask(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, object userState);

        public abstract MobileSyncMethods SupportSyncMethods { get; }

        public abstract MobileSyncSupports SyncSupports { get; }

        /// <summary>Whether the messages match the store.</summary>
        public SyncState SyncState
        {
            get { return syncState; }
            set { syncState = value; }
        }

        /// <summary>
        /// Adds a new plain text message (SMS) to the thread.
        /// </summary>
        public IMsgItem Add(string number, string body)
        {
            ISmsItemList list = this as ISmsItemList;
            if (list == null)
            {
                throw new NotSupportedException("Messages are added through the list of a thread.");
            }
            return list.Add(SmsType.SMS, number, body);
        }

        /// <summary>The message with the id; null when there is none.</summary>
        public T Find(int id)
        {
            foreach (TI item in this)
            {
                T message = (T)(object)item;
                if (message.Id == id)
                {
                    return message;
                }
            }
            return null;
        }

        /// <summary>Orders messages by time, oldest first.</summary>
        protected int TimeComparer(T x, T y)
        {
            return DateTime.Compare(x.Time, y.Time);
        }

        /// <summary>Puts the messages in time order, oldest first.</summary>
        public void SortByTime()
        {
            ListSort(TimeComparer);
        }

        /// <summary>
        /// Removes the message when it belongs to this list; false for any other object.
        /// </summary>
        public bool Remove(IMsgItem item)
        {
            TI message = item as TI;
            if (message == null)
            {
                return false;
            }
            return base.Remove(message);
        }
    }
}
