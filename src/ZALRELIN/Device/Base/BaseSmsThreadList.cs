using System;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Text message threads of the device, with the message count (StatItem). Threads are found by
    /// id or by the numbers of their members.
    /// </summary>
    internal abstract class BaseSmsThreadList<T, TI> : DataItemList<T, TI>
        where T : BaseSmsThread<IOSThreadRecord>, TI
        where TI : class
    {
        private readonly StatItem statItem = new StatItem();
        private SyncState syncState;

        /// <summary>Task that loads the threads (with their messages) the given way.</summary>
        public abstract AsyncTask GetLoadTask(MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState);

        /// <summary>Task that counts the messages into StatItem without loading them.</summary>
        public abstract AsyncTask GetLoadStatTask(SyncCompletedHandler completed, object userState);

        public abstract MobileSyncMethods SupportSyncMethods { get; }

        /// <summary>Task that loads the threads the normal way.</summary>
        public AsyncTask GetLoadTask(SyncCompletedHandler completed, object userState)
        {
            return GetLoadTask(MobileResLoadWay.Normal, completed, userState);
        }

        /// <summary>Starts loading the threads.</summary>
        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = GetLoadTask(completed, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// Loads the threads and waits for it. With Local, threads already loaded are kept; any
        /// other kind loads them again. True when the threads are loaded.
        /// </summary>
        public bool Load(SyncLoadKind loadKind)
        {
            if (loadKind == SyncLoadKind.Local && SyncState == SyncState.Loaded)
            {
                return true;
            }
            return GetLoadTask(null, null).Start(true);
        }

        /// <summary>Whether the list matches the store.</summary>
        public SyncState SyncState
        {
            get { return syncState; }
            set { syncState = value; }
        }

        /// <summary>Message count and attachment size of the store, and whether they must be counted again.</summary>
        public StatItem StatItem
        {
            get { return statItem; }
        }

        /// <summary>Marks the counts as out of date, so they are counted again.</summary>
        public void MarkStatDirtied()
        {
            statItem.IsDirtied = true;
        }

        /// <summary>The thread with the id; null when there is none.</summary>
        public T Find(int id)
        {
            foreach (TI item in this)
            {
                T thread = (T)(object)item;
                if (thread.Id == id)
                {
                    return thread;
                }
            }
            return null;
        }

        /// <summary>
        /// The first thread whose members are exactly the numbers (compared as phone numbers, in
        /// any order); null when there is none.
        /// </summary>
        public T Find(string[] numbers)
        {
            if (numbers == null || numbers.Length == 0)
            {
                return null;
            }
            foreach (TI item in this)
            {
                T thread = (T)(object)item;
                string[] members = thread.Numbers;
                if (members.Length == numbers.Length && ContainsAll(members, numbers) && ContainsAll(numbers, members))
                {
                    return thread;
                }
            }
            return null;
        }

        private static bool ContainsAll(string[] list, string[] values)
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

        /// <summary>Removes the thread when it belongs to this list; false for any other object.</summary>
        public bool Remove(IMsgThread item)
        {
            TI thread = item as TI;
            if (thread == null)
            {
                return false;
            }
            return base.Remove(thread);
        }
    }
}
