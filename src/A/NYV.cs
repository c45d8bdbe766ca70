namespace A
{
     sealed class NYV
    {
        /// <summary>
        /// A static remote media-info reference.
        /// </summary>
        internal static global::Syromex.Multimedia.MediaInfo.IRemoteMediaInfo I;
    }
}
