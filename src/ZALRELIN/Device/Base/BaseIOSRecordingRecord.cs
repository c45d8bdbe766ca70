using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// One voice memo of the recordings database (Recordings.db, CloudRecordings.db from iOS 12).
    /// </summary>
    public class BaseIOSRecordingRecord : DataRecord
    {
        /// <summary>The row id (Z_PK).</summary>
        public long Id;

        /// <summary>The id the media library syncs the memo under; 0 when the database keeps none.</summary>
        public long SyncId;

        public string Title;

        /// <summary>The path of the audio file as the database keeps it.</summary>
        public string Path;

        /// <summary>Length in seconds.</summary>
        public double Duration;

        /// <summary>When the memo was recorded.</summary>
        public DateTime AddedTime;

        /// <summary>The folder the memo is filed in (iOS 14 and later); 0 for none.</summary>
        public int FolderId;

        /// <summary>The memo's flags; negative for a memo in "Recently Deleted" (iOS 13 and later).</summary>
        public int flags;

        /// <summary>The memo's unique id (ZUNIQUEID), kept for a memo written back.</summary>
        public string UniqueId;
    }
}
