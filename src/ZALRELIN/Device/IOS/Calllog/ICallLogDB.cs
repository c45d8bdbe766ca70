using System;
using System.Collections.Generic;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS.Calllog
{
    /// <summary>
    /// The local copy of the call history database of a device (CallHistory.storedata or
    /// call_history.db). Changes are kept in one transaction until Commit.
    /// </summary>
    internal interface ICallLogDB : IDisposable
    {
        /// <summary>Whether the database file is there.</summary>
        bool Exists { get; }

        /// <summary>The calls of the log, newest first.</summary>
        IEnumerable<BaseCalllogRecord> GetItems();

        /// <summary>Calls the log marks as deleted but still holds.</summary>
        IEnumerable<BaseCalllogRecord> GetDeletedItems();

        /// <summary>
        /// Writes the change of the item (added, modified or deleted); gives the rows changed.
        /// </summary>
        int UpdateCallItem(CallItem item, string regionName);

        /// <summary>Deletes every call; gives the rows deleted.</summary>
        int ClearAll();

        /// <summary>Makes the changes so far permanent.</summary>
        void Commit();
    }
}
