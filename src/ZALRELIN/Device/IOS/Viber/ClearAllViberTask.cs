/*
 * Empties all Viber data through IViberDB.ClearAll, where any non-negative result, zero included,
 * counts as success; no data item is passed to the base class and owner is not used.
 */
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS.Viber
{
    class ClearAllViberTask : SyncViberAsyncTask
    {
        public ClearAllViberTask(ViberManager owner, SyncItemCompletedHandler itemCompleted, object userState) :
            base(null, itemCompleted, userState)
        {
        }
        public override bool Prepare(IViberDB db)
        {
            IsSuccess = db.ClearAll() >= 0;
            return IsSuccess;
        }
    }
}
