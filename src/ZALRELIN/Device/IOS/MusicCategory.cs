using ZALRELIN.Device.IOS.Medias;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// An artist, album or genre of the device library.
    /// </summary>
    internal class MusicCategory : DataItem<MusicCategory.CategoryRecord>, IAudioCategory
    {
        private AudioCategoryType categoryType;
        private AudioCategoryKind categoryKind;

        /// <summary>
        /// The number of media that use this category (counted before a save; 0 means unused).
        /// </summary>
        public int RefCount;

        public MusicCategory(long id, string title, AudioCategoryType categoryType, AudioCategoryKind categoryKind, string feedUrl)
            : base(new CategoryRecord())
        {
            this.Record.id = id;
            this.Record.title = title;
            this.Record.feedUrl = feedUrl;
            this.categoryType = categoryType;
            this.categoryKind = categoryKind;
        }

        public long Id
        {
            get { return this.Record.id; }
        }

        public string Title
        {
            get { return this.Record.title; }
        }

        public AudioCategoryType CategoryType
        {
            get { return this.categoryType; }
        }

        public AudioCategoryKind CategoryKind
        {
            get { return this.categoryKind; }
        }

        /// <summary>
        /// Class name of the category in the ATC operations (delete_album, delete_item_artist,
        /// delete_genre).
        /// </summary>
        internal string ClassName
        {
            get
            {
                switch (this.categoryType)
                {
                    case AudioCategoryType.Album:
                        return "album";
                    case AudioCategoryType.Artist:
                        return "item_artist";
                    default:
                        return "genre";
                }
            }
        }

        /// <summary>
        /// The transaction task that carries this category's change to the device; null when it
        /// has none.
        /// </summary>
        public AsyncTask GetSaveTask(SyncItemCompletedHandler itemCompleted, object userState)
        {
            SyncItemAction action;
            switch (this.ItemState)
            {
                case DataItemState.Deleted:
                    action = SyncItemAction.Delete;
                    break;
                case DataItemState.Added:
                case DataItemState.Modified:
                    action = SyncItemAction.AddOrModify;
                    break;
                default:
                    return null;
            }
            TransactionTask task = new TransactionTask(this.Id, this, null, null, userState, itemCompleted, action);
            task.ItemClassName = this.ClassName;
            return task;
        }

        /// <summary>
        /// The data of one artist, album or genre row.
        /// </summary>
        public class CategoryRecord : DataRecord
        {
            public long id;
            public string title;
            public string feedUrl;
        }
    }
}
