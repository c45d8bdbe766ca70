/*
 * Base for Kik write tasks. Each subclass puts its database change in Prepare, which receives an
 * IKikDB, and WithCount is true only for the Add action.
 */
using System;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS.Kik
{
    internal abstract class SyncKikAsyncTask : SyncItemAsyncTask, ITransactionAsyncTask
    {

        public abstract bool Prepare(IKikDB smsdb);

        public SyncKikAsyncTask(IDataItem dataItem, SyncItemCompletedHandler itemCompleted, object userState)
            : base(null, null, null, userState, itemCompleted, dataItem)
        {
        }

        public Boolean WithCount { get { return Action == SyncItemAction.Add; } }
    }
}
