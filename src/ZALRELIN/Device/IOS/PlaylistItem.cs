namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// One media of a playlist.
    /// </summary>
    internal class PlaylistItem : DataItem
    {
        private Playlist playlist;
        private long mediaId;

        public PlaylistItem(Playlist playlist, long mediaId)
        {
            this.playlist = playlist;
            this.mediaId = mediaId;
        }

        public Playlist Playlist
        {
            get { return this.playlist; }
        }

        /// <summary>
        /// Id of the media this item plays.
        /// </summary>
        public long MediaId
        {
            get { return this.mediaId; }
        }
    }
}
