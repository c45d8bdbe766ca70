namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Paths on a jailbroken device's root file system.
    /// </summary>
    public static class Const
    {
        /// <summary>
        /// Where the device keeps a downloaded system update while it prepares it.
        /// </summary>
        public const string PATH_ERASE_IpsswpCache = "/private/var/MobileSoftwareUpdate";

        /// <summary>
        /// The downloaded system update assets.
        /// </summary>
        public const string PATH_ERASE_Update = "/private/var/MobileAsset/Assets/com_apple_MobileAsset_SoftwareUpdate";

        /// <summary>
        /// The device's download folder.
        /// </summary>
        public const string PATH_ERASE_WIPEDATA_Downloads = "/private/var/mobile/Media/Downloads";
    }
}
