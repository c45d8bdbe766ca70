namespace ZALRELIN.Data.Objects
{
    /// <summary>
    /// One directory (domain) row of the local backup database.
    /// </summary>
    public class DirectoryRecord
    {
        public long Id { get; set; }

        /// <summary>The backup domain, e.g. "HomeDomain" or "AppDomain-bundle.id".</summary>
        public string Domain { get; set; }

        /// <summary>The directory's path on the device.</summary>
        public string Path { get; set; }

        /// <summary>The change state as stored (a ChangeState value).</summary>
        public int State { get; set; }

        public bool IsSelected { get; set; }
    }
}
