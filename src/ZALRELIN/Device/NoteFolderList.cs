/*
 * Holds the note folders of one owner (HOF) and builds their sync operations. The full sync is a
 * NotesFetchOperation that rebuilds the folder list from the device. The changes sync is an RUK
 * built from the caller's handler. Each public GetSyncOperation variant passes its operation to
 * the owner's OHB before returning it, and OnCompleted records in SyncState whether the fetch
 * ended with IHK.I.
 */
using ZALRELIN.Device;
using ZALRELIN.Device.Protocols;
using ZALRELIN.Device.IOS;

namespace ZALRELIN.Device
{
    internal class NoteFolderList : DataItemList<NoteFolder, DCI>, CCI
    {
        private HOF owner;

        private ZGK syncState;

        /// <summary>
        /// Counter behind the TB of added folders. Clear does not reset it, so ids keep rising
        /// across clears.
        /// </summary>
        private int mNumber;

        internal NoteFolderList(HOF owner)
        {
            this.owner = owner;
        }

        internal void Clear()
        {
            syncState = ZGK.NB;
            base.ListClear();
        }

        DCI CCI.I(string name)
        {
            return Add(name);
        }

        /// <summary>
        /// TB is set after the folder is added, from a pre-incremented counter. Example: three Adds
        /// give ids 1, 2 and 3, and after a Clear the next Add gives 4.
        /// </summary>
        public NoteFolder Add(string name)
        {
            NoteFolder artist = new NoteFolder(owner, name);
            this.Add(artist);
            artist.TB = ++mNumber;
            return artist;
        }

        /// <summary>
        /// Linear scan that returns the first folder whose TB equals id, or null when none matches.
        /// </summary>
        public DCI GetFolderById(int id)
        {
            foreach (NoteFolder artist in this)
            {
                if (artist.TB == id)
                {
                    return artist;
                }
            }
            return null;
        }

        public AGK GetSyncOperation(SyncCompletedHandler completedHandler, object userData)
        {
            NBF syncOperation = GetInnerSyncOperation(completedHandler, userData);
            owner.OHB((ITK)syncOperation);
            return syncOperation;
        }

        internal NBF GetInnerSyncOperation(SyncCompletedHandler completedHandler, object userData)
        {
            // OnCompleted is combined before the caller's handler, so SyncState is already ZGK.I
            // on IHK.I, or ZGK.AB otherwise, when completedHandler runs.
            NotesFetchOperation syncOperation = new NotesFetchOperation(owner,
                new SyncCompletedHandler(OnCompleted) +
                    completedHandler, userData);
            return syncOperation;
        }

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

        public AGK GetChangesSyncOperation(SyncCompletedHandler completedHandler, object userData)
        {
            return GetChangesSyncOperation(completedHandler, null, userData);
        }

        public AGK GetChangesSyncOperation(SyncCompletedHandler completedHandler, SyncItemCompletedHandler itemCompletedHandler, object userData)
        {
            ITK syncOperation = GetInnerSyncOperation(completedHandler, itemCompletedHandler, userData);
            owner.OHB(syncOperation);
            return syncOperation;
        }

        public ITK GetInnerSyncOperation(SyncCompletedHandler completedHandler, SyncItemCompletedHandler itemCompletedHandler, object userData)
        {
            // Only the caller's handler is given to the RUK. OnCompleted is not chained, so this
            // operation does not change SyncState.
            RUK mainSyncOp = new RUK(completedHandler, userData);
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

        void CCI.RemoveAt(int i)
        {
            base.RemoveAt(i);
        }

        DCI CCI.get_SN(int index)
        {
            return this[index];
        }

        /// <summary>
        /// Explicit VGK member that forwards to the base SyncVersion.
        /// </summary>
        int VGK.SyncVersion
        {
            get { return base.SyncVersion; }
        }
    }
}
