using System;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Recovery
{
    /// <summary>
    /// A note found by the database recovery scan. Folder is the name of the note's folder; Note is
    /// the body text.
    /// </summary>
    public class DRNoteItem
    {
        public int RowID { get; set; }
        public bool Deleted { get; set; }
        public string Title { get; set; }
        public string Note { get; set; }
        public string Folder { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime ModifyDate { get; set; }
        public int UserCount { get; set; }

        /// <summary>
        /// Copies the note into a note record, with RowID as its id.
        /// </summary>
        public void Fill(BaseNoteRecord record)
        {
            record.id = RowID;
            record.title = Title;
            record.content = Note;
            record.mimeType = "text/plain";
            record.addedTime = CreateDate;
            record.modifiedTime = ModifyDate;
            record.IsRecovered = Deleted;
        }
    }
}
