using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A local copy of Safari's bookmarks database. Writes between BeginUpdate and EndUpdate go in one
    /// transaction; UpdateItem inserts, updates or deletes by the item's state and returns the rows changed.
    /// </summary>
    public interface IBookmarkDB : IDisposable
    {
        bool Exists { get; }
        IEnumerable<BaseIOSBookmarkRecord> GetItems();
        int UpdateItem(BaseIOSBookmark<BaseIOSBookmarkRecord> item);
        int ClearAll();
        void BeginUpdate();
        void EndUpdate();
    }
}
