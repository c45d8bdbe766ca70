/*
 * Base for Line edits applied to an ILineDB: each subclass implements Prepare to make its change
 * and set IsSuccess.
 */
using System;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS.Line {
    internal abstract class SyncLineAsyncTask : SyncItemAsyncTask, ITransactionAsyncTask {
        public abstract bool Prepare(ILineDB smsdb);
        /// <summary>
        /// True only when the action is Clear.
        /// </summary>
        public bool WithCount {
            get { return Action == SyncItemAction.Clear; }
        }
        /// <summary>
        /// The data item may be null, as it is for clearing everything.
        /// </summary>
        public SyncLineAsyncTask(IDataItem dataItem, SyncItemCompletedHandler itemCompleted, object userState)
            : base(null, null, null, userState, itemCompleted, dataItem) {
        }
    }
}
