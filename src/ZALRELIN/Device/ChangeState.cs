namespace ZALRELIN.Device
{
    /// <summary>
    /// How an entry of a backup differs from what the device holds; 0 when it is unchanged.
    /// </summary>
    public enum ChangeState
    {
        /// <summary>
        /// New here; it is to be sent to the device.
        /// </summary>
        Added = 1,

        /// <summary>
        /// Removed here; it is to be removed from the device.
        /// </summary>
        Removed = 2,

        /// <summary>
        /// Left out of the restore.
        /// </summary>
        Excluded = 3,
    }
}
