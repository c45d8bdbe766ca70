/*
 * Wraps one Voicemail so that a sync batch can write it to the voicemail database. Prepare passes
 * the item to UpdateItem and succeeds only when at least one row is reported written.
 */
using System;

using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS.VoiceMail
{
    class SaveVoicemailTask : SyncVoicemailAsyncTask, ITransactionAsyncTask
    {
        public SaveVoicemailTask(Voicemail item, SyncItemCompletedHandler itemCompleted, object userState)
            : base(item, itemCompleted, userState)
        {
        }

        public new Voicemail DataItem
        {
            get { return (Voicemail)base.DataItem; }
        }
        public bool WithCount
        {
            // True only for items being added, not for other sync actions.
            get { return this.Action == SyncItemAction.Add; }
        }

        public override bool Prepare(IVoicemailDB calldb)
        {
            Voicemail item = this.DataItem;
            // A result of 0 means nothing was written and marks the task failed.
            this.IsSuccess = calldb.UpdateItem(item) > 0;
            return this.IsSuccess;
        }
    }
}
