/*
 * Wraps one NoteAttachment as an item sync operation, passing it to ZTB with the handler and state
 * while leaving the first three base arguments null; LB is always false.
 */
using ZALRELIN.Device;
using ZALRELIN.Device.Protocols;
using ZALRELIN.Device.IOS;

namespace ZALRELIN.Device
{
    internal class NoteAttachmentSyncItemOperation : ZTB, NGK
    {
        public NoteAttachmentSyncItemOperation(NoteAttachment track, SyncItemCompletedHandler completedHandler, object asyncState)
            : base(null, null, null, asyncState, completedHandler, track)
        {

        }

        public bool LB
        {
            get{ return false; }
        }

    }
}
