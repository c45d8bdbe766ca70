/*
 * Sync item task that carries no data item and, when prepared against a voicemail database, clears
 * it.
 */
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS.VoiceMail
{
    class ClearAllVoicemailListTask : SyncVoicemailAsyncTask
    {
        VoicemailManager owner;
        public ClearAllVoicemailListTask(VoicemailManager owner, SyncItemCompletedHandler itemCompleted, object userState)
            : base(null, itemCompleted, userState)
        {
            this.owner = owner;
        }

        public override bool Prepare(IVoicemailDB calldb)
        {
            // Any non-negative count from ClearAll is success, so clearing an already empty
            // database (count 0) still succeeds.
            this.IsSuccess = calldb.ClearAll() >= 0;
            return this.IsSuccess;
        }
    }
}
