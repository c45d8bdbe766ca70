/*
 * A folder that owns one NoteList, created in the constructor with the same owner and stored in
 * the base I. That list is exposed as Notes for internal callers and as a YBI through DCI.HBB.
 */
using ZALRELIN.Device;
using ZALRELIN.Device.Protocols;
using ZALRELIN.Device.IOS;
using ZALRELIN.Utilities;

namespace ZALRELIN.Device
{
    internal class NoteFolder : XUB<UUB>, DCI
    {
        private HOF owner;

        public NoteFolder(HOF owner, UUB descriptor)
            : base(descriptor)
        {
            this.owner = owner;
            base.I = new NoteList(owner);
        }

        public AGK GetSyncOperation(SyncItemCompletedHandler completedHandler, object userData)
        {
            ITK syncOperation = GetInnerSyncOperation(completedHandler, userData);
            owner.OHB(syncOperation);
            return syncOperation;
        }

        internal ITK GetInnerSyncOperation(SyncItemCompletedHandler completedHandler, object userData)
        {
            return null;
        }

        public HOF Owner
        {
            get
            {
                return this.owner;
            }
        }

        YBI DCI.HBB
        {
            get { return base.I; }
        }

        public NoteList Notes
        {
            get { return (NoteList) base.I; }
        }
    }
}
