/*
 * Scans the notes database folder for recoverable rows while the device's notes resource is
 * locked, and merges them into the manager's folders. OnWork hands OnScanItem to
 * IOSDBRecover.Scan, which calls it once per item with a progress percent. Each deleted note, and
 * each note whose row id is not yet listed, is attached to a matching folder, the first folder or
 * a new one.
 */
using System;
using System.IO;
using System.Collections.Generic;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.Recovery;
using System.Collections;

namespace ZALRELIN.Device.IOS
{
    class NotesDBRecoveryTask : AsyncTask
    {
        private NotesManager owner;
        private string dbPath;
        /// <summary>
        /// Keyed by a deleted note's title, modify date, body, folder and user count, so a second
        /// deleted note with the same five values is skipped.
        /// </summary>
        private IDictionary<string, int> delDuplicateDict = new Dictionary<string, int>();  //remove same deleted note.
        /// <summary>
        /// Next id for a deleted note, counting down: the first recovered note gets -1, the next
        /// -2, and so on.
        /// </summary>
        private int deleteid;

        public NotesDBRecoveryTask(NotesManager owner, string dbPath)
        {
            this.owner = owner;
            this.dbPath = dbPath;
        }
        protected override bool OnWork(object workUserState)
        {
            // EndLockRes sits in the finally block, so the lock is released even if the scan
            // throws.
            owner.Device.BaseDevice.BeginLockRes(AMDeviceResKey.Notes);
            try
            {
                deleteid = -1;
                IOSDBRecover.Scan<DRNoteItem>(System.IO.Path.GetDirectoryName(dbPath),
                    new IOSDBRecover.ScanItemCallBack<DRNoteItem>(OnScanItem),
                     IOSDBRecover.ScanType.USE_BASE,
                     IOSDBRecover.ScanDBType.Notes);
            }
            finally
            {
                owner.Device.BaseDevice.EndLockRes(AMDeviceResKey.Notes);
            }
            return true;

        }

        private void OnScanItem(DRNoteItem item, int percent)
        {
            if (item != null)
            {
                if (item.Deleted || owner.Folders.FindNoteById(item.RowID) == null)
                {
                    if (item.Deleted)
                    {
                        string key = String.Format("{0}_{1}_{2}_{3}_{4}", item.Title, item.ModifyDate, item.Note, item.Folder, item.UserCount);
                        if (delDuplicateDict.ContainsKey(key))
                        {
                            // Returning here also skips the progress report for this duplicate.
                            return;
                        }
                        delDuplicateDict.Add(key, 0);
                        
                        item.RowID = deleteid;
                        deleteid--;
                    }

                    NoteFolder folder = null;

                    // A named folder that is not found, or an unnamed note when no folders exist,
                    // leads to a new folder below; otherwise an unnamed note goes to the first
                    // folder.
                    if (!string.IsNullOrEmpty(item.Folder))
                    {
                        folder = owner.Folders.Find(item.Folder) as NoteFolder;
                    }
                    else if (owner.Folders.Count > 0)
                    {
                       folder= owner.Folders[0] as NoteFolder;
                    }

                    if (folder == null)
                    {
                        var record = new Base.BaseIOSNoteFolderRecord();
                        record.title = item.Folder;
                        // The new folder is flagged recovered only when the note that caused it
                        // was deleted.
                        record.IsRecovered = item.Deleted;
                        folder = new NoteFolder(owner, record);
                        owner.Folders.Add(folder);
                        folder.AcceptChanges();
                    }

                    var recordItem = new Base.BaseNoteRecord();
                    item.Fill(recordItem);

                    var noteItem = new NoteItem(folder, recordItem);
                    folder.Items.Add(noteItem);
                    noteItem.AcceptChanges();
                }
            }
            base.OnProgress(percent);
        }


    }
}
