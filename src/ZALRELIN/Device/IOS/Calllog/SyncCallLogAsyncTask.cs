/*
 * Call-log sync items that act on an already open call-log database: each subclass implements
 * Prepare against an ICallLogDB, stores the outcome in IsSuccess and returns it. SaveCallItemTask
 * writes one CallItem using the device's two-letter region name, and ClearAllCallListTask empties
 * the log.
 */
namespace ZALRELIN.Device.IOS.Calllog
{
    using System;
    using ZALRELIN.Device;
    using ZALRELIN.Device.Base;
    using ZALRELIN.Device.IOS.Protocols;

    internal abstract class SyncCallLogAsyncTask : SyncItemAsyncTask
    {
        public abstract bool Prepare(ICallLogDB calldb);
        public SyncCallLogAsyncTask(IDataItem dataItem, SyncItemCompletedHandler itemCompleted, object userState)
            : base(null, null, null, userState, itemCompleted, dataItem)
        {

        }
    }
    internal class SaveCallItemTask : SyncCallLogAsyncTask, ITransactionAsyncTask
    {
        public SaveCallItemTask(CallItem item, SyncItemCompletedHandler itemCompleted, object userState)
            : base(item, itemCompleted, userState)
        {
        }
        public override bool Prepare(ICallLogDB calldb)
        {
            var item = this.DataItem;
            // Success needs a count above zero from UpdateCallItem; a result of 0 counts as
            // failure.
            IsSuccess = calldb.UpdateCallItem(item, item.Owner.Device.DeviceInfo.TwoLetterRegionName) > 0;
            return IsSuccess;
        }
        public CallItem DataItem
        {
            get
            {
                return (CallItem)base.DataItem;
            }
        }

        /// <summary>
        /// True only when the item's action is Delete.
        /// </summary>
        public bool WithCount
        {
            get
            {
                return this.Action == SyncItemAction.Delete;
            }
        }
    }
    internal class ClearAllCallListTask : SyncCallLogAsyncTask
    {
        private CallManager owner;
		public ClearAllCallListTask(CallManager owner, SyncItemCompletedHandler itemCompleted, object userState)
			: base(null, itemCompleted, userState)
        {
            this.owner = owner;
        }
        public override bool Prepare(ICallLogDB calldb)
        {
            // Any non-negative result counts as success, so a result of 0 still succeeds; only a
            // negative result fails.
            IsSuccess = calldb.ClearAll() >= 0;
            return IsSuccess;
        }
    }
}
