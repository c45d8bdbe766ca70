/*
 * Abstract base for Viber item tasks that run against an IViberDB as transaction tasks; subclasses
 * implement Prepare, and WithCount is true only when the item action is Add.
 */
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS.Viber
{
    internal abstract class SyncViberAsyncTask : SyncItemAsyncTask, ITransactionAsyncTask
    {
        public abstract bool Prepare(IViberDB smsdb);

        public SyncViberAsyncTask(IDataItem dataItem, SyncItemCompletedHandler itemCompleted, object userState)
            : base(null, null, null, userState, itemCompleted, dataItem)
        {
        }

        public bool WithCount
        {
            get
            {
                return Action == SyncItemAction.Add;
            }
        }
    }
}
