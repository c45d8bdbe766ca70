namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// How large a thumbnail is made against the device's screen.
    /// </summary>
    internal enum ThumbnailQuality
    {
        /// <summary>As large as the screen allows.</summary>
        High
    }
}
