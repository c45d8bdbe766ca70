/*
 * Loads bookmarks directly from the device through the mobile sync service rather than from a
 * backup file. OnWork opens a bookmarks session and runs two requests in order: one fetches all
 * records, the other acknowledges changes. OnLoadBookmark handles each reply, deserialising
 * bookmark and folder entries into the shared bookmarkRecordList keyed by Id. LoadData then
 * rebuilds the manager's list from that dictionary and resolves parent Ids from parent SyncIds.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Common;
using ZALRELIN.Serialization;
using ZALRELIN.Configuration;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
    class BookmarkLoadSyncTask : MobileSyncTask
    {
        private BookmarkManager owner;
        /// <summary>
        /// Records from both replies collect here. Dictionary.Add throws on a duplicate key, so an
        /// Id that appears twice across the replies raises an exception inside OnLoadBookmark.
        /// </summary>
        private Dictionary<int, BookmarkEntityRecord> bookmarkRecordList = new Dictionary<int, BookmarkEntityRecord>();

        public BookmarkLoadSyncTask(BookmarkManager owner, SyncCompletedHandler completed, object userState)
            : base(owner.Device.BaseDevice, completed, userState)
        {
            this.owner = owner;
        }

        protected override bool OnWork(object workUserState)
        {
            bool result = true;
            MobileSyncService service = base.SyncService;
            if (service.Start())
            {
                using (MobileSyncSession session = service.NewBookmarksSession)
                {
                    List<RequestTask> taskList = new List<RequestTask>(4);

                    taskList.Add(new RequestTask(
                        service,
                        session.GetAllRecordsFromDeviceRequest,
                        new SyncCompletedHandler(OnLoadBookmark), null));

                    taskList.Add(new RequestTask(
                        service,
                        session.AcknowledgeChangesFromDeviceRequest,
                        new SyncCompletedHandler(OnLoadBookmark), null));

                    foreach (RequestTask task in taskList)
                    {
                        // &= lets the second request run even after the first fails; the result is
                        // true only if both succeed.
                        result &= base.ExecuteTask(task);
                    }

                    // LoadData runs whatever the request outcomes were, so any records gathered
                    // replace the list's contents.
                    LoadData();
                }
            }
            return result;
        }

        void LoadData()
        {
            owner.Bookmarks.ListClear();

            foreach (BookmarkEntityRecord record in this.bookmarkRecordList.Values)
            {
                Bookmark bookmark = new Bookmark(owner, record);
                owner.Bookmarks.ListAdd(bookmark);
            }

            // FixParentId runs only after every record has been added, so a parent listed after
            // its child can still be found. AcceptChanges then marks the loaded set as accepted.
            owner.Bookmarks.FixParentId();
            owner.Bookmarks.AcceptChanges();

        }

        private void OnLoadBookmark(object sender, SyncCompletedEventArgs e)
        {
            // The explicit cast expects SyncResult to be a property list or null.
            NSPropertyList nsResult = (NSPropertyList)e.SyncResult;
            if (e.Result == SyncResult.Success && nsResult != null)
            {
                // The record dictionary is read from the third array entry; a reply that is not an
                // array, or has two or fewer entries, adds nothing.
                if (nsResult.ContectType == NSDataType.Array && nsResult.ContentArray.Count > 2)
                {
                    NSDictionary dic = nsResult.ContentArray[2] as NSDictionary;
                    if (dic != null)
                    {
                        PListSerializer serializer = new PListSerializer();
                        foreach (KeyValuePair<string, object> kv in dic)
                        {
                            // Entries of any other entity type fall through the switch and are
                            // ignored. Bookmarks and folders are deserialised the same way, and
                            // each keeps the reply's dictionary key as Key.
                            RecordEntity.EntityType type = RecordEntity.GetEntityType(kv);
                            switch (type)
                            {
                                case RecordEntity.EntityType.Bookmark:
                                    BookmarkEntityRecord bookmarkRecord = (BookmarkEntityRecord)serializer.Deserialize((NSDictionary)kv.Value, typeof(BookmarkEntityRecord));
                                    bookmarkRecord.Key = kv.Key;
                                    bookmarkRecordList.Add(bookmarkRecord.Id, bookmarkRecord);
                                    break;
                                case RecordEntity.EntityType.BookmarkFolder:
                                    BookmarkEntityRecord folderRecord = (BookmarkEntityRecord)serializer.Deserialize((NSDictionary)kv.Value, typeof(BookmarkEntityRecord));
                                    folderRecord.Key = kv.Key;
                                    bookmarkRecordList.Add(folderRecord.Id, folderRecord);
                                    break;
                            }
                        }
                    }
                }
            }
        }
    }
}
