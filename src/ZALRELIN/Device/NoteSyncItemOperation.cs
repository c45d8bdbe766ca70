/*
 * Wraps one note (IOF) as an item sync operation; NotesCommitOperation.SetSyncOperations later
 * reads the note back through ZTB.VF.
 */
using ZALRELIN.Device.Protocols;

namespace ZALRELIN.Device
{
    internal class NoteSyncItemOperation : ZTB, NGK
    {
        public NoteSyncItemOperation(IOF album, SyncItemCompletedHandler completedHandler, object asyncState)
            : base(null, null, null, asyncState, completedHandler, album)
        {

        }
    }
}
