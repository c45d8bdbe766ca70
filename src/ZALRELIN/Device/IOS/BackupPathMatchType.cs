namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// How a backup search role compares a record's domain with its own.
    /// </summary>
    public enum BackupPathMatchType
    {
        /// <summary>
        /// The domain starts with the role's domain (ordinal, any case).
        /// </summary>
        Prefix = 0,
    }
}
