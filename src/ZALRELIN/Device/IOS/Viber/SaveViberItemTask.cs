/*
 * Two item tasks that write one edited Viber record back through IViberDB: SaveViberCallItemTask
 * updates a call item and SaveViberThreadTask updates a thread. Each Prepare succeeds only when
 * the update reports more than zero affected rows. DataItem casts the item given to the
 * constructor back to its concrete type.
 */
using ZALRELIN.Device.Base;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS.Viber
{
    class SaveViberCallItemTask : SyncViberAsyncTask
    {
        private ViberCallItem owner;
        public SaveViberCallItemTask(ViberCallItem owner, SyncItemCompletedHandler completed, object userstate)
            : base(owner, completed, userstate)
        {
            this.owner = owner;
        }

        public override bool Prepare(IViberDB db)
        {
            IsSuccess = db.UpdateCallItem(DataItem) > 0;
            return IsSuccess;
        }

        public ViberCallItem DataItem { get { return (ViberCallItem)base.DataItem; } }
    }

    class SaveViberThreadTask : SyncViberAsyncTask
    {
        private ViberThread owner;
        public SaveViberThreadTask(ViberThread owner, SyncItemCompletedHandler completed, object userstate)
            : base(owner, completed, userstate)
        {
            this.owner = owner;
        }

        public override bool Prepare(IViberDB db)
        {
            IsSuccess = db.UpdateItem(DataItem) > 0;
            return IsSuccess;
        }

        public ViberThread DataItem { get { return (ViberThread)base.DataItem; } }
    }
}
