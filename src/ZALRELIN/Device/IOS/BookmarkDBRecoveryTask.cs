/*
 * Scans the folder that holds the bookmarks database for Safari records through IOSDBRecover, and
 * adds recovered items that are not already in the manager's list. OnWork holds the
 * VirtualDevice_DE lock for the whole scan. The scan calls OnScanItem for each item with a
 * progress percentage; OnScanItem adds the item if it is new and forwards the progress.
 */
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Recovery;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    class BookmarkDBRecoveryTask : AsyncTask
    {
        private BookmarkManager owner;
        private string dbPath;

        public BookmarkDBRecoveryTask(BookmarkManager owner, string dbPath)
        {
            this.owner = owner;
            this.dbPath = dbPath;
        }

        protected override bool OnWork(object workUserState)
        {
            owner.Device.BaseDevice.BeginLockRes(AMDeviceResKey.VirtualDevice_DE);
            try
            {
                IOSDBRecover.Scan<DRSafariItem>(Path.GetDirectoryName(dbPath),
                    OnScanItem,
                    IOSDBRecover.ScanType.Include,
                    IOSDBRecover.ScanDBType.Safari);
            }
            finally
            {
                owner.Device.BaseDevice.EndLockRes(AMDeviceResKey.VirtualDevice_DE);
            }
            // Returns true however many items were recovered.
            return true;
        }

        /// <summary>
        /// Matches by content through IBookmarkHelper.Equal rather than by Id. A recovered row
        /// whose fields equal a listed bookmark is therefore skipped even when its Id differs.
        /// </summary>
        bool Find(BaseIOSBookmarkRecord newRecord)
        {
            foreach (IBookmark item in owner.Bookmarks)
            {
                if (IBookmarkHelper.Equal(item, newRecord))
                {
                    return true;
                }
            }

            return false;
        }

        void OnScanItem(DRSafariItem item, int percent)
        {
            if (item != null)
            {
                // An item is a candidate when it is flagged deleted or when no listed bookmark has
                // its RowID. For example, a live row with RowID 12 is ignored when the list
                // already holds Id 12.
                if ((item.Deleted == true) || (owner.Bookmarks.Find(item.RowID) == null))
                {
                    BaseIOSBookmarkRecord record = new BaseIOSBookmarkRecord();
                    item.Fill(record);
                    if (!Find(record))
                    {
                        Bookmark bookmark = new Bookmark(owner, record);
                        owner.Bookmarks.ListAdd(bookmark);
                        bookmark.AcceptChanges();
                    }
                }
            }

            // Progress is reported on every callback, including callbacks with a null item.
            OnProgress(percent);
        }
    }
}
