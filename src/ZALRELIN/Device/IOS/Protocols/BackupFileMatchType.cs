namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// How a backup handler matched a received file.
    /// </summary>
    public enum BackupFileMatchType
    {
        /// <summary>
        /// Not matched.
        /// </summary>
        None = 0,
        /// <summary>
        /// Matched by its file id in the handler's needed files.
        /// </summary>
        MatchFile = 1,
        /// <summary>
        /// Matched by the prefix of its device path in the handler's included directories.
        /// </summary>
        MatchDirs = 2,
        /// <summary>
        /// Same value as MatchFile: a needed file.
        /// </summary>
        File = MatchFile,
        /// <summary>
        /// Same value as MatchDirs: a file taken under an included directory, which handlers then
        /// filter by its extension.
        /// </summary>
        Extension = MatchDirs
    }
}
