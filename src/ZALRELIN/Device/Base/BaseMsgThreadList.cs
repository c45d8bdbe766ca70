using System;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Threads of one chat store, with the message count of the store (StatItem). Threads sort
    /// by the time of their last message and are found by the numbers of their members.
    /// </summary>
    internal abstract class BaseMsgThreadList<T, TI> : DataItemList<T, TI>
        where T : class, TI, IBaseMsgThread, IMsgThread
        where TI : class
    {
        private readonly StatItem statItem = new StatItem();
        private SyncState syncState;

        /// <summary>
        /// Task that loads the threads (with their messages) the given way.
        /// </summary>
        public abstract AsyncTask GetLoadTask(MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState);

        /// <summary>
        /// Task that loads the threads the normal way.
        /// </summary>
        public AsyncTask GetLoadTask(SyncCompletedHandler completed, object userState)
        {
            return GetLoadTask(MobileResLoadWay.Normal, completed, userState);
        }

        /// <summary>
        /// Starts loading the threads (the normal way) and returns the running task.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = GetLoadTask(completed, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// Work of saving the list itself, after its threads. The threads carry every change (each
        /// saves its messages and attachments), so by default there is nothing more to write.
        /// </summary>
        protected virtual bool OnSave(AsyncTask task, object userState)
        {
            return true;
        }

        /// <summary>
        /// Task that saves the changed threads.
        /// </summary>
        public abstract AsyncTask GetSaveTask(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, object userState);

        public abstract MobileSyncMethods SupportSyncMethods { get; }

        public abstract MobileSyncSupports SyncSupports { get; }

        /// <summary>
        /// Whether the list matches the store: loading, loaded, failed or out of date.
        /// </summary>
        public SyncState SyncState
        {
            get { return syncState; }
            set { syncState = value; }
        }

        /// <summary>
        /// Task that counts the messages of the store into StatItem without loading them.
        /// </summary>
        public abstract AsyncTask GetLoadStatTask(SyncCompletedHandler completed, object userState);

        /// <summary>
        /// Marks the list as no longer matching the store, so it is loaded again.
        /// </summary>
        public void MarkDirty()
        {
            SyncState = SyncState.UnSync;
        }

        /// <summary>
        /// Marks the counts as out of date, so they are counted again.
        /// </summary>
        public void MarkStatDirtied()
        {
            statItem.IsDirtied = true;
        }

        /// <summary>
        /// Orders threads by the time of their last message, oldest first.
        /// </summary>
        protected int TimeComparer(T x, T y)
        {
            return DateTime.Compare(x.ThreadRecord.time, y.ThreadRecord.time);
        }

        /// <summary>
        /// The first thread whose members are exactly the given numbers (compared as phone
        /// numbers, in any order); null when there is none.
        /// </summary>
        public IMsgThread Find(string[] numbers)
        {
            if (numbers == null || numbers.Length == 0)
            {
                return null;
            }
            foreach (T thread in this)
            {
                MsgNumberList members = thread.ThreadRecord.numberInfos;
                if (members.Count == numbers.Length && ContainsAll(members, numbers) && ContainsAll(numbers, members))
                {
                    return thread;
                }
            }
            return null;
        }

        private static bool ContainsAll(System.Collections.Generic.IEnumerable<string> list, System.Collections.Generic.IEnumerable<string> values)
        {
            foreach (string value in values)
            {
                bool found = false;
                foreach (string item in list)
                {
                    if (PhoneNumberUtils.compare(value, item, true))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Removes the thread when it belongs to this list; false for any other object.
        /// </summary>
        public bool Remove(IMsgThread item)
        {
            T thread = item as T;
            if (thread == null)
            {
                return false;
            }
            return base.Remove(thread);
        }

        /// <summary>
        /// Message count (and attachment size) of the store, and whether it must be counted
        /// again.
        /// </summary>
        public StatItem StatItem
        {
            get { return statItem; }
        }
    }
}
