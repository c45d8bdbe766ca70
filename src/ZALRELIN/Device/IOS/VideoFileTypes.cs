namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The video file types the device's media library takes.
    /// </summary>
    internal static class VideoFileTypes
    {
        /// <summary>
        /// The video manager's list, shared and not copied.
        /// </summary>
        public static string[] Extensions
        {
            get { return VideoManager.supportFileExtensions; }
        }
    }
}
