using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Recovery
{
    /// <summary>
    /// A Safari row (bookmark or history visit) found by the database recovery scan. RowID is the
    /// row's primary key; Deleted is set for a row read from free space.
    /// </summary>
    public class DRSafariItem
    {
        public int RowID { get; set; }
        public bool Deleted { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public int ParentId { get; set; }
        public BookmarkType Type { get; set; }
        public DateTime VisitTime { get; set; }
        public int VisitCount { get; set; }

        /// <summary>
        /// Copies the row into a bookmark record. A deleted row keeps no id (0), so it is saved as new.
        /// </summary>
        public void Fill(BaseIOSBookmarkRecord record)
        {
            record.id = Deleted ? 0 : RowID;
            record.title = Title;
            record.url = Url;
            record.parentid = ParentId;
            record.type = Type;
            record.IsRecovered = Deleted;
        }

        /// <summary>
        /// Copies the row into a history record. A deleted row keeps no id (0).
        /// </summary>
        public void Fill(BaseBrowserHistoryRecord record)
        {
            record.id = Deleted ? 0 : RowID;
            record.title = Title;
            record.url = Url;
            record.visittime = VisitTime;
            record.visitcount = VisitCount;
            record.IsRecovered = Deleted;
        }
    }
}
