namespace ZALRELIN.Device.Base.Photos
{
    /// <summary>
    /// The load ways a photo manager checks its MobileResLoadWay against.
    /// </summary>
    public static class PhotoLoadWay
    {
        /// <summary>
        /// The photos were loaded from the device backup, so their files are read from it.
        /// </summary>
        public const MobileResLoadWay Backup = MobileResLoadWay.Backup;
    }
}
