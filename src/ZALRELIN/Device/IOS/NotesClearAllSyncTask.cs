/*
 * Clears every notes record on the device through a mobile sync session, and empties the local
 * folder list only when the device's reply allows it. OnWork starts the sync service and sends the
 * clear-all message in a notes session. OnClear reads the reply and sets finalResult, which OnWork
 * then combines with the request's own outcome.
 */
using System;
using ZALRELIN.Serialization;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    class NotesClearAllSyncTask : MobileSyncTask
    {
        /// <summary>
        /// Compared with the third element of the device reply; a match means the local data is
        /// kept.
        /// </summary>
        private const String ERROR = "Couldn't clear changes on device";
        NotesManager owner;
        /// <summary>
        /// Starts false and only OnClear sets it true, so a missing or unreadable reply leaves the
        /// task failed.
        /// </summary>
        Boolean finalResult;

        public NotesClearAllSyncTask(NotesManager owner, SyncCompletedHandler completed, Object userState)
            : base(owner.Device.BaseDevice, completed, userState)
        {
            this.owner = owner;
        }

        protected override bool OnWork(Object workUserState)
        {
            Boolean syncResult = false;
            MobileSyncService syncService = base.SyncService;
            if (syncService.Start())
            {
                using (MobileSyncSession session = syncService.NewNotesSession)
                {
                    NSArray array = session.SDMessageClearAllRecordsOnDevice;
                    MobileSyncTask.RequestTask requestTask = new MobileSyncTask.RequestTask(syncService, array, OnClear, null);

                    syncResult = base.ExecuteTask(requestTask);
                }
            }
            // & binds tighter than &&, so both the reply check and the request must succeed before
            // base.OnWork runs; if Start fails, both flags stay false.
            return finalResult & syncResult && base.OnWork(workUserState);
        }

        private void OnClear(Object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Ok)
            {
                NSPropertyList clearResponse = e.SyncResult as NSPropertyList;
                if (clearResponse != null)
                {
                    NSArray array = clearResponse.ContentArray;
                    // A reply with more than two elements never sets finalResult true, whatever
                    // its third element holds; only a shorter reply clears the folders.
                    if (array.Count > 2)
                    {
                        if (array[2].ToString().Equals(ERROR))
                        {
                            //keep old data
                            finalResult = false;
                        }
                    }
                    else
                    {
                        finalResult = true;
                        owner.Folders.ListClear();
                    }
                }
            }
        }


    }
}
