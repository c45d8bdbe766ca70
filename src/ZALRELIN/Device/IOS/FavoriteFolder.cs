using System.Collections;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// A favourite album of the photo library: an album synced from the computer, a user album of
    /// the device, or a smart album of the device (favourites, selfies, people, ...). Its items
    /// refer to photos of the library.
    /// </summary>
    internal class FavoriteFolder : DataItem<FavoriteFolder.FolderRecord>, IFavoriteFolder
    {
        /// <summary>
        /// The album as the photo database gives it (see PhotoDB5.AlbumInfo.Fill).
        /// </summary>
        internal class FolderRecord
        {
            public int id;
            public string uid;
            public string title;
            /// <summary>
            /// UUID of the cover photo.
            /// </summary>
            public string keyPhotoId;
            public MediaFolderCategory category;
            public FavoriteSubClass subClass;
            public AlbumType albumType;
        }

        private readonly PhotoManager owner;
        private readonly FavoriteItemList items = new FavoriteItemList();

        public FavoriteFolder(PhotoManager owner, FolderRecord record)
            : base(record)
        {
            this.owner = owner;
        }

        public PhotoManager Owner
        {
            get { return owner; }
        }

        public int IntId
        {
            get { return Record.id; }
        }

        public string UID
        {
            get { return Record.uid; }
        }

        public string Title
        {
            get { return Record.title; }
        }

        public string KeyPhotoId
        {
            get { return Record.keyPhotoId; }
            set { Record.keyPhotoId = value; }
        }

        public MediaFolderCategory Category
        {
            get { return Record.category; }
        }

        public FavoriteSubClass SubClass
        {
            get { return Record.subClass; }
        }

        /// <summary>
        /// An album synced from the computer (the photo library's albums: category PhotoLibrary) is
        /// shown, sent back by the photo sync, and may be deleted and edited; an album of the
        /// device (its own user albums and smart albums) is only shown.
        /// </summary>
        public FavoriteAttributes Attributes
        {
            get
            {
                if (Record.category == MediaFolderCategory.PhotoLibrary)
                {
                    return FavoriteAttributes.Visible | FavoriteAttributes.Users | FavoriteAttributes.Removeable | FavoriteAttributes.FolderEditable;
                }
                return FavoriteAttributes.Visible;
            }
        }

        public FavoriteItemList Items
        {
            get { return items; }
        }

        IEnumerable IFavoriteFolder.Items
        {
            get { return items; }
        }
    }
}
