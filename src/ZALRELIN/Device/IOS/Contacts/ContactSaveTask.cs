/*
 * Sync item carrying either a Contact or a ContactGroup as its data item; it does no work itself,
 * and ContactSyncModifyTask collects these and fires their completion.
 */
namespace ZALRELIN.Device.IOS.Contacts
{
    using ZALRELIN.Device.IOS.Protocols;

    internal class ContactSaveTask : SyncItemAsyncTask
    {
        public ContactSaveTask(Contact contact, SyncItemCompletedHandler itemCompleted, object userState) 
            : base(null, null, null, userState, itemCompleted, contact)
        {
        }

        public ContactSaveTask(ContactGroup group, SyncItemCompletedHandler itemCompleted, object userState) 
            : base(null, null, null, userState, itemCompleted, group)
        {
        }
    }
}
