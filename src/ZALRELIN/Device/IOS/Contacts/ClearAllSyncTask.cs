/*
 * Erases every contact record on the device through a mobile-sync contacts session. It first loads
 * the account list when it is not yet loaded, then sends the session's clear-all message as a
 * request task, and runs the base sync work only if that request succeeded.
 */
namespace ZALRELIN.Device.IOS.Contacts
{
    using ZALRELIN.Device.IOS.Protocols;

    internal class ClearAllSyncTask : MobileSyncTask
    {
        private ContactManager owner;
        public ClearAllSyncTask(ContactManager owner, SyncCompletedHandler completed, object userState)
			:base(owner.Device.BaseDevice, completed, userState)
        {
            this.owner = owner;
        }

        protected override bool OnWork(object workUserState)
        {
            bool success = true;

            MobileSyncService syncService = this.SyncService;
            // Accounts are loaded before the contacts session opens, and only when their state is
            // not already Loaded.
            if(owner.Accounts.SyncState != SyncState.Loaded)
            {
                base.ExecuteTask(owner.Accounts.GetLoadTask(null, null));
            }

            using (MobileSyncSession session = syncService.NewContactsSession)
            {
                var array = session.SDMessageClearAllRecordsOnDevice;
                MobileSyncTask.RequestTask task = new MobileSyncTask.RequestTask(syncService, array, OnClear, null);
                success = base.ExecuteTask(task);
            }

            // The && short-circuits, so base.OnWork runs only after a successful clear request.
            return success && base.OnWork(workUserState);
        }

        private void OnClear(object sender, SyncCompletedEventArgs e)
        {
        }
    }
}
