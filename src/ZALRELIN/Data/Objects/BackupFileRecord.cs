namespace ZALRELIN.Data.Objects
{
    /// <summary>
    /// One file row of the local backup database.
    /// </summary>
    public class BackupFileRecord
    {
        public long Id { get; set; }

        public long DirectoryId { get; set; }

        /// <summary>The bundle id of the application the file belongs to (empty for none).</summary>
        public string BundleId { get; set; }

        public string Name { get; set; }

        /// <summary>The file's path on the device.</summary>
        public string Path { get; set; }

        public long Size { get; set; }

        /// <summary>The change state as stored (a ChangeState value).</summary>
        public int State { get; set; }

        public bool IsSelected { get; set; }
    }
}
