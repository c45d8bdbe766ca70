namespace ZALRELIN.Device
{
    /// <summary>
    /// Kind of the junk files a clean-up pass finds on the device: a camera or app leftover,
    /// downloads, logs, cropped image caches, and the media and photos iTunes synced.
    /// </summary>
    public enum RubbishFileType
    {
        camera = 0,
        app,
        Download,
        Log,
        ImageSizeCrop,
        RFT_IOSITUNES_SYNC_MUSIC,
        RFT_IOSITUNES_SYNC_PHOTO,
    }
}
