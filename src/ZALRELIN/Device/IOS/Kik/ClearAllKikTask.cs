/*
 * Queued Kik write task that empties the Kik database through IKikDB.ClearAll and counts any
 * non-negative result, zero included, as success.
 */
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS.Kik
{
    internal class ClearAllKikTask : SyncKikAsyncTask
    {
        public ClearAllKikTask(KikManager owner, SyncItemCompletedHandler itemCompleted, object userState)
            : base(null, itemCompleted, userState)
        { }

        public override bool Prepare(IKikDB db)
        {
            IsSuccess = (db.ClearAll() >= 0);
            return IsSuccess;
        }
    }
}
