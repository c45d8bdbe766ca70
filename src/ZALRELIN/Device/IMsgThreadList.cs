using System;
using System.Collections;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The threads of a messaging app.
    /// </summary>
    public interface IMsgThreadList : IMobileList<IMsgThread>, ICollection
    {
        /// <summary>
        /// The thread with exactly these participants' numbers, or null.
        /// </summary>
        IMsgThread Find(String[] numbers);
    }
}
