namespace ZALRELIN.Data.Objects
{
    /// <summary>
    /// One change message row of the local backup database: a file entry of the backup with where
    /// it lives on the device and in the local backup.
    /// </summary>
    public class MessageRecord
    {
        public long Id { get; set; }

        public long FileId { get; set; }

        public string DevicePath { get; set; }

        public string LocalPath { get; set; }

        /// <summary>The media type as stored (a MediaType value).</summary>
        public int MediaType { get; set; }

        public long Size { get; set; }

        /// <summary>The change state as stored (a ChangeState value).</summary>
        public int State { get; set; }

        public bool IsSelected { get; set; }
    }
}
