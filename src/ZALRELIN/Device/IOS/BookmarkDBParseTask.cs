/*
 * Reads a downloaded bookmarks database file into the manager's bookmark list. LoadBookmarkDBInfo
 * holds the device's VirtualDevice_DE resource lock while a BookmarkDB is opened on the given path
 * and read. The finally block releases the lock even when opening or reading throws.
 */
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
    class BookmarkDBParseTask : AsyncTask
    {
        private BookmarkManager owner;
        private string dbPath;

        public BookmarkDBParseTask(BookmarkManager owner, string dbPath)
        {
            this.owner = owner;
            this.dbPath = dbPath;
        }

        protected override bool OnWork(object workUserState)
        {
            return LoadBookmarkDBInfo();
        }

        bool LoadBookmarkDBInfo()
        {
            bool result = false;
            owner.Device.BaseDevice.BeginLockRes(AMDeviceResKey.VirtualDevice_DE);
            try
            {
                using (IBookmarkDB bookmarkDB = new BookmarkDB(dbPath, owner.Device.BaseDevice.Info.ProductVersion, false))
                {
                    result = LoadBookmarks(bookmarkDB);
                }
            }
            finally
            {
                owner.Device.BaseDevice.EndLockRes(AMDeviceResKey.VirtualDevice_DE);
            }

            return result;
        }

        bool LoadBookmarks(IBookmarkDB bookmarkDB)
        {
            // The list is emptied first, so running the parse again replaces the contents rather
            // than appending to them. Each record's parent SyncId is resolved, and the record is
            // marked accepted as soon as it is added.
            owner.Bookmarks.ListClear();
            foreach (BaseIOSBookmarkRecord item in bookmarkDB.GetItems())
            {
                Bookmark bookmark = new Bookmark(owner, item);
                owner.Bookmarks.ListAdd(bookmark);
                bookmark.FixParentSyncId();
                bookmark.AcceptChanges();
            }
            // Returns true once enumeration ends; a failure can only surface as an exception.
            return true;
        }

    }
}
