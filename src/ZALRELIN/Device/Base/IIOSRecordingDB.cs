using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A local copy of the device's voice memo database. Writes are kept in one transaction up
    /// to Commit.
    /// </summary>
    public interface IIOSRecordingDB : IDisposable
    {
        /// <summary>Whether the database file is there.</summary>
        bool Exists { get; }

        IEnumerable<BaseIOSRecordingRecord> GetAllRecordings();

        /// <summary>
        /// Writes the memo: <paramref name="action"/> Add, Delete or Modify says what to do; any
        /// other action lets the item's state decide. Gives the rows changed.
        /// </summary>
        int UpdateItem(BaseRecordingItem<BaseIOSRecordingRecord> item, SyncItemAction action);

        /// <summary>Deletes every memo, in the transaction up to Commit.</summary>
        bool ClearAll();

        /// <summary>Deletes every memo and commits at once.</summary>
        bool ClearRecording();

        void Commit();
    }
}
