namespace ZALRELIN.Device.Base.Photos
{
    /// <summary>
    /// One album of the device photo database (or made on the host), as a PhotoFolder holds it.
    /// Plain fields, so that DataItem can compare and copy it.
    /// </summary>
    public class IOSPhotoFolderRecord
    {
        public int id;
        public string uid;
        public string title;
        public string subtitle;
        public MediaFolderCategory category;
        public MediaFolderKind kind;
        public AlbumType albumType;
        /// <summary>
        /// UID of the cover photo; empty when the album has none.
        /// </summary>
        public string keyPhotoId;

        public IOSPhotoFolderRecord()
        {
        }

        public IOSPhotoFolderRecord(int id, string uid, string title, MediaFolderCategory category, AlbumType albumType)
        {
            this.id = id;
            this.uid = uid;
            this.title = title;
            this.category = category;
            this.albumType = albumType;
        }
    }
}
