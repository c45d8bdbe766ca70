/*
 * Holds thread items and finds one by Id with a linear scan that casts each element to ThreadItem,
 * returning the first match or null.
 */
using System.Collections.Generic;

namespace ZALRELIN.Device.IOS
{
    public class ThreadList : List<IThreadItem>, ISmsThreadList
    {
        public ThreadList() { }

        public IThreadItem Find(int threadId)
        {
            foreach (ThreadItem thread in this)
            {
                if (thread.Id == threadId)
                    return thread;
            }

            return null;
        }
    }
}
