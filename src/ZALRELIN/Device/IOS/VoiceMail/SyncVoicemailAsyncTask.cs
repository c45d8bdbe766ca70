/*
 * Base for voicemail sync item tasks. It forwards only the data item, completion handler and user
 * state to SyncItemAsyncTask, and each subclass supplies Prepare against an IVoicemailDB.
 */
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS.VoiceMail
{
    abstract class SyncVoicemailAsyncTask : SyncItemAsyncTask
    {
        public SyncVoicemailAsyncTask(IDataItem dataItem, SyncItemCompletedHandler itemCompleted, object userState)
            : base(null, null, null, userState, itemCompleted, dataItem)
        {
        }

        public abstract bool Prepare(IVoicemailDB calldb);
    }
}
