/*
 * Writes one edited Line thread back through ILineDB.UpdateItem.
 */
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS.Line {
    internal class SaveLineThreadTask : SyncLineAsyncTask {
        LineThread owner;

        public LineThread DataItem {
            get { return (LineThread)base.DataItem; }
        }

        public SaveLineThreadTask(LineThread owner, SyncItemCompletedHandler completed, object userstate)
            : base(owner, completed, userstate) {
            this.owner = owner;
        }

        public override bool Prepare(ILineDB db) {
            // Success needs a positive result, so an update that changes no row counts as a
            // failure.
            IsSuccess = db.UpdateItem(DataItem) > 0;

            return IsSuccess;
        }
    }
}
