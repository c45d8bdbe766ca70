/*
 * A save task that clears every bookmark in the database. Prepare calls ClearAll, then adds each
 * record that GetItems still returns to the manager's list as an accepted Bookmark; the base save
 * task is given null as its item.
 */
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
    class ClearAllBookmarksTask : BookmarkSaveTask
    {
        private BookmarkManager owner;

        public ClearAllBookmarksTask(BookmarkManager owner, SyncItemCompletedHandler itemCompleted, object userState)
            : base(null, itemCompleted, userState)
        {
            this.owner = owner;
        }

        public override bool Prepare(IBookmarkDB db)
        {
            // A ClearAll result of zero counts as success and only a negative value fails. The
            // re-read and re-adding of records still happen on failure.
            IsSuccess = db.ClearAll() >= 0;
            foreach (BaseIOSBookmarkRecord record in db.GetItems())
            {
                var item = new Bookmark(owner, record);
                owner.Bookmarks.Add(item);
                item.AcceptChanges();
            }
            return IsSuccess;
        }
    }
}
