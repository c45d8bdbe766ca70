using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A local copy of the device's Notes database. Changes are kept in a transaction until Commit.
    /// The Update methods insert, update or delete by the item's state and return the rows changed.
    /// </summary>
    public interface INotesDB : IDisposable
    {
        bool Exists { get; }
        int GetMaxPK();
        IEnumerable<BaseIOSNoteFolderRecord> GetFolders();
        IEnumerable<BaseNoteRecord> GetItems(BaseNoteFolder<BaseIOSNoteFolderRecord> folder);
        IEnumerable<BaseIOSNoteAttachmentRecord> GetAttachments(BaseNoteItem<BaseNoteRecord> note);
        IEnumerable<BaseIOSNoteAttachmentThumbnailRecord> GetThumbnails(BaseIOSNoteAttachmentRecord attachment);
        int UpdateFolder(BaseNoteFolder<BaseIOSNoteFolderRecord> folder);
        int UpdateItem(BaseNoteItem<BaseNoteRecord> note);
        int UpdateAttachment(BaseIOSNoteAttachment<BaseIOSNoteAttachmentRecord> attachment);
        int ClearAll();
        void Commit();
    }
}
