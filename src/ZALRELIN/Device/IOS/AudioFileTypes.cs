namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The audio file types the device's music library takes.
    /// </summary>
    internal static class AudioFileTypes
    {
        /// <summary>
        /// The music manager's list, shared and not copied.
        /// </summary>
        public static string[] Extensions
        {
            get { return MusicManager.supportFileExtensions; }
        }
    }
}
