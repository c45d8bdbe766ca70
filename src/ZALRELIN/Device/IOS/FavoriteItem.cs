namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// One photo of a favourite album: a reference (MediaId, the asset UUID) to a photo of the
    /// library.
    /// </summary>
    internal class FavoriteItem : DataItem<FavoriteItem.ItemRecord>
    {
        /// <summary>
        /// The item as the photo database gives it (see PhotoDB5.FavoriteInfo.Fill).
        /// </summary>
        internal class ItemRecord
        {
            public string id;
            public int order;
            /// <summary>
            /// UUID of the photo asset.
            /// </summary>
            public string mediaId;
            /// <summary>
            /// Category of the album the asset came from.
            /// </summary>
            public MediaFolderCategory category;
        }

        private readonly FavoriteFolder owner;

        public FavoriteItem(FavoriteFolder owner, ItemRecord record)
            : base(record)
        {
            this.owner = owner;
        }

        public string Id
        {
            get { return Record.id; }
        }

        public string MediaId
        {
            get { return Record.mediaId; }
        }

        public int Order
        {
            get { return Record.order; }
        }

        public MediaFolderCategory Category
        {
            get { return Record.category; }
        }

        /// <summary>
        /// The album of the library that holds the photo; null when the photo isn't loaded.
        /// </summary>
        public PhotoFolder Folder
        {
            get
            {
                Photo photo = owner.Owner.Find(MediaId);
                return photo == null ? null : photo.Folder;
            }
        }
    }
}
