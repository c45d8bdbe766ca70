/*
 * Clears every Line record through ILineDB.ClearAll; the task carries no data item of its own.
 */
namespace ZALRELIN.Device.IOS.Line {
    using ZALRELIN.Device.Base;

    internal class ClearAllLineTask : SyncLineAsyncTask {
        public ClearAllLineTask(LineManager owner, SyncItemCompletedHandler itemCompleted, object userState)
            : base(null, itemCompleted, userState) {
        }

        public override bool Prepare(ILineDB db) {
            // Any non-negative result counts as success, so clearing a store that is already empty
            // does not fail.
            IsSuccess = db.ClearAll() >= 0;
            return IsSuccess;
        }
    }
}
