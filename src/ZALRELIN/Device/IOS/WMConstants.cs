namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// File names of a backup folder.
    /// </summary>
    public static class WMConstants
    {
        /// <summary>
        /// The backup's manifest database (iOS 10 and later).
        /// </summary>
        public const string Backup_Manifest_DB_File = "Manifest.db";
    }
}
