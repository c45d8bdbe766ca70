/*
 * Reloads only the device's contact groups into the ContactManager with one get-all-records
 * request in a contacts session. The request's callback, OnLoad, empties Groups, then reads the
 * record dictionary at index 2 of the returned array and adds a ContactGroup for each group
 * record, marking it unchanged.
 */
using System.Collections;
using System.Collections.Generic;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Serialization;
namespace ZALRELIN.Device.IOS.Contacts
{
    class GroupSyncLoadTask : MobileSyncTask
    {
        private ContactManager owner;

        public GroupSyncLoadTask(ContactManager owner, SyncCompletedHandler completed, object userState)
            : base(owner.Device.BaseDevice, completed, userState)
        {
            this.owner = owner;
        }

        protected override bool OnWork(object workUserState)
        {
            bool result = false;

            MobileSyncService syncService = this.SyncService;
            using (MobileSyncSession session = syncService.NewContactsSession)
            {
                MobileSyncTask.RequestTask task = new MobileSyncTask.RequestTask(syncService, session.GetAllRecordsFromDeviceRequest, new SyncCompletedHandler(OnLoad), null);
                result = this.ExecuteTask(task);
            }

            // base.OnWork runs only when the request succeeded.
            return result && base.OnWork(workUserState);
        }

        private void OnLoad(object sender, SyncCompletedEventArgs e)
        {
            // The list is cleared before the result is checked, so a failed request leaves Groups
            // empty.
            owner.Groups.ListClear();
            NSPropertyList plist = (NSPropertyList)e.SyncResult;
            if (e.Result == SyncResult.Succeed && plist != null)
            {
                foreach (KeyValuePair<string, object> pair in ((ArrayList)plist.ContentArray)[2] as NSDictionary)
                {
                    IEntityRecord entity = RecordEntity.GetEntity(pair);
                    // Records that GetEntity cannot read, and every record type other than Group,
                    // are skipped.
                    if (entity != null && entity.EntityType == RecordEntity.EntityType.Group)
                    {
                        ContactGroup cg = new ContactGroup(owner, (GroupRecord)entity);
                        owner.Groups.ListAdd(cg);
                        cg.AcceptChanges();
                    }
                }
            }
        }
    }
}
