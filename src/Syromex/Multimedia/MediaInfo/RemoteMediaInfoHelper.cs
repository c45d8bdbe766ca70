namespace Syromex.Multimedia.MediaInfo
{
    /// <summary>
    /// Gives the media info server to use.
    /// </summary>
    public static class RemoteMediaInfoHelper
    {
        /// <summary>
        /// The media info server: the one in this process, which reads the files' containers and
        /// tags. Release it with COMHelper.DisposeComObject.
        /// </summary>
        public static IRemoteMediaInfo CreateInstance()
        {
            return new TagMediaInfo();
        }
    }
}
