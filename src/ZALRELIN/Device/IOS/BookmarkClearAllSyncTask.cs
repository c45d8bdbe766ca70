/*
 * Clears all bookmark records on the device through the mobile sync service, then mirrors the
 * clearance in the local bookmark list. OnWork starts the service, opens a bookmarks session, and
 * runs the clear-all request as a child task, waiting for it to finish. OnClear runs with the
 * reply and sets the shared finalResult flag, which OnWork reads afterwards.
 */
using System;
using ZALRELIN.Common;
using ZALRELIN.Serialization;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    class BookmarkClearAllSyncTask : MobileSyncTask
    {
        private BookmarkManager owner;
        const string ERROR = "Couldn't clear changes on device";
        private bool finalResult = false;

        public BookmarkClearAllSyncTask(BookmarkManager owner, SyncCompletedHandler completed, object userState)
            : base(owner.Device.BaseDevice, completed, userState)
        {
            this.owner = owner;
        }

        protected override bool OnWork(object workUserState)
        {
            bool result = false;
            MobileSyncService service = base.SyncService;
            if (service.Start())
            {
                using (MobileSyncSession session = service.NewBookmarksSession)
                {
                    NSArray request = session.SDMessageClearAllRecordsOnDevice;
                    RequestTask deleteTask = new RequestTask(service,
                        request,
                        new SyncCompletedHandler(OnClear), null);

                    result = base.ExecuteTask(deleteTask);
                }
            }

            // & binds tighter than &&, so base.OnWork runs only when OnClear set finalResult and
            // the request task succeeded. finalResult starts false, so a reply that never reaches
            // the success branch makes OnWork return false.
            return finalResult & result && base.OnWork(workUserState);
        }

        void OnClear(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Success)
            {
                NSPropertyList nsResult = e.SyncResult as NSPropertyList;
                if (nsResult != null)
                {
                    NSArray array = nsResult.ContentArray;
                    // A reply with more than two entries is handled as a message whose third entry
                    // is compared with ERROR. On this branch finalResult stays false whether or
                    // not the text matches.
                    if (array.Count > 2)
                    {
                        if (array[2].ToString().Equals(ERROR))
                        {
                            finalResult = false;
                        }
                    }
                    else
                    {
                        // Only bookmarks that exist, are not presets, have a nonzero Id and are
                        // marked deletable are removed locally. AcceptChanges then commits those
                        // deletions in the list before finalResult is set to true.
                        foreach (Bookmark bookmark in owner.Bookmarks)
                        {
                            if (bookmark.Kind != BookmarkKind.Preset && bookmark.ItemExists && bookmark.Id != 0
                                && bookmark.Record.deletable!=0)
                            {
                                bookmark.Delete();
                            }
                        }
                        owner.Bookmarks.AcceptChanges();
                        finalResult = true;
                    }
                }
            }
        }

    }
}
