/*
 * Holds the attachments of one note (IOF) and builds the operation that syncs the changed ones.
 * GetSyncOperationInner wraps each entry returned by GetChanges in its own item operation under
 * one RUK. GetSyncOperation passes that RUK to the owning note's IGB.OHB before returning it.
 */
using ZALRELIN.Device;
using ZALRELIN.Device.Protocols;
using ZALRELIN.Device.IOS;

namespace ZALRELIN.Device
{
    internal class NoteAttachmentList : DataItemList<NoteAttachment, BCI>, ZBI
    {
        private IOF Owner;
        private ZGK syncState;

        internal NoteAttachmentList(IOF album)
        {
            this.Owner = album;
        }

        /// <summary>
        /// Empties the list and returns the sync state to ZGK.NB, so a state from an earlier sync
        /// does not carry over to new entries.
        /// </summary>
        internal void Clear()
        {
            syncState = ZGK.NB;
            base.ListClear();
        }

        public BCI Add(string name)
        {
            NoteAttachment track = new NoteAttachment(Owner, name);
            this.Add(track);
            return track;
        }

        /// <summary>
        /// Linear scan that returns the first attachment whose TB equals id, or null when none
        /// matches.
        /// </summary>
        public BCI GetTrackById(int id)
        {
            foreach (NoteAttachment track in this)
            {
                if (track.TB == id)
                {
                    return track;
                }
            }
            return null;
        }

        /// <summary>
        /// Chained into the sync operation, so the sync state follows the result of each sync
        /// as well as the setter and Clear.
        /// </summary>
        private void OnCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == IHK.I)
            {
                syncState = ZGK.I;
            }
            else
            {
                syncState = ZGK.AB;
            }
        }

        public AGK GetSyncOperation(SyncCompletedHandler completedHandler, object userData)
        {
            // Delegates with no per-item handler, so each item operation receives a null
            // SyncItemCompletedHandler.
            return GetSyncOperation(completedHandler, null, userData);
        }

        public AGK GetSyncOperation(SyncCompletedHandler completedHandler, SyncItemCompletedHandler itemCompletedHandler, object asyncState)
        {
            ITK syncOperation = GetSyncOperationInner(completedHandler, itemCompletedHandler, asyncState);
            Owner.IGB.OHB(syncOperation);
            return syncOperation;
        }

        public ITK GetSyncOperationInner(
            SyncCompletedHandler completedHandler, SyncItemCompletedHandler itemCompletedHandler, object asyncState)
        {
            // OnCompleted is combined first, so the sync state is already updated when the
            // caller's completedHandler runs. A null completedHandler leaves only OnCompleted in
            // the chain.
            SyncCompletedHandler handler = new SyncCompletedHandler(OnCompleted);
            handler += completedHandler;
            RUK mainSyncOp = new RUK(handler, asyncState);
            NoteAttachment track;
            // Only entries reported by GetChanges get a child operation, so with no changes the
            // RUK has no children.
            NoteAttachment[] changes = base.GetChanges();
            for(int i = 0 ; i <changes.Length; i++)
            {
                track = changes[i];
                mainSyncOp.VF(
                    (AGK)track.GetInnerSyncOperation( itemCompletedHandler, asyncState));
            }
            return mainSyncOp;
        }

        public DHK ContainerType
        {
            get { return DHK.I; }
        }

        public ZGK SyncState
        {
            get
            {
                return this.syncState;
            }
            internal set
            {
                this.syncState = value;
            }
        }

        public AHK SyncOption
        {
            get { return AHK.CB; }
        }

        void ZBI.RemoveAt(int i)
        {
            base.RemoveAt(i);
        }

        /// <summary>
        /// Explicit interface indexer that returns the entry at index through this list's own
        /// indexer.
        /// </summary>
        BCI ZBI.get_SN(int index)
        {
            return this[index];
        }
    }
}
