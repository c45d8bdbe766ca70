namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The media of a media library manager, in load order.
    /// </summary>
    internal class PlayableMediaList : DataItemList<PlayableMedia, IPlayableMedia>, IPlayableMediaList
    {
        private MediaManageBase owner;

        public PlayableMediaList(MediaManageBase owner)
        {
            this.owner = owner;
        }

        public MediaManageBase Owner
        {
            get { return this.owner; }
        }

        /// <summary>
        /// The media with the given id, or null.
        /// </summary>
        public PlayableMedia Find(long id)
        {
            lock (this.SyncRoot)
            {
                foreach (IPlayableMedia item in this)
                {
                    PlayableMedia media = (PlayableMedia)item;
                    if (media.Id == id)
                    {
                        return media;
                    }
                }
            }
            return null;
        }
    }
}
