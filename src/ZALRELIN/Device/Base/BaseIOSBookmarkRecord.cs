using ZALRELIN.Device;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// One row of the "bookmarks" table of Safari's Bookmarks.db. editable/deletable are the
    /// table's 0/1 columns; a bookmark the sync service may not touch has syncable false.
    /// </summary>
    public class BaseIOSBookmarkRecord : DataRecord
    {
        public int id;
        public string title;
        public string url;
        public int parentid;
        public BookmarkType type;
        public int position;
        public string syncId;
        public string parentSyncId;
        public int editable = 1;
        public int deletable = 1;
        public bool syncable = true;
    }
}
