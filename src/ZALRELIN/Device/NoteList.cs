/*
 * Holds the notes (IOF) of one folder and builds their sync operations. Add creates notes locally.
 * GetSyncOperation runs a NotesFetchOperation and records its outcome in SyncState through
 * OnCompleted. GetChangesSyncOperation wraps each entry from GetChanges in a NoteSyncItemOperation
 * under one RUK. Both public entry points pass the built operation to the owner's OHB before
 * returning it.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Protocols;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device.Utils;

namespace ZALRELIN.Device
{
    internal class NoteList : DataItemList<IOF, ACI>, YBI
    {
        private HOF Owner;
        private ZGK syncState;

        internal NoteList(HOF owner)
        {
            this.Owner = owner;
        }

        /// <summary>
        /// Internal reset that empties the list through ListClear and returns the sync state to
        /// ZGK.NB, unlike YBI.Clear.
        /// </summary>
        internal void Clear()
        {
            syncState = ZGK.NB;
            base.ListClear();
        }

        /// <summary>
        /// RB and SB get the same DateTime.Now value. NB gets the same VZF string that
        /// NotesCommitOperation.BuildEditedNotes sends as contentType.
        /// </summary>
        public ACI Add(string title, string content)
        {
            IOF note = new IOF(Owner);
            note.Title = title;
            note.DW = content;
            note.RB = note.SB = DateTime.Now;
            note.NB = VZF.I(24507);
            this.Add(note);
            return note;
        }

        /// <summary>
        /// Adds a note without setting its title, content, times or NB here.
        /// </summary>
        public ACI Add()
        {
            IOF note = new IOF(Owner);
            this.Add(note);
            return note;
        }

        /// <summary>
        /// Linear scan that returns the first note whose TB equals id, or null when none matches.
        /// </summary>
        public ACI GetNoteById(int id)
        {
            foreach (IOF note in this)
            {
                if (note.TB == id)
                {
                    return note;
                }
            }
            return null;
        }

        public AGK GetSyncOperation(SyncCompletedHandler completedHandler, object userData)
        {
            NBF syncOperation = GetNoteSyncOperation(completedHandler, userData);
            Owner.OHB((ITK)syncOperation);
            return syncOperation;
        }

        public NBF GetNoteSyncOperation(SyncCompletedHandler completedHandler,
                    object userData)
        {
            // OnCompleted runs before the caller's handler, so SyncState is already set when
            // completedHandler sees the result.
            NotesFetchOperation syncOperation = new NotesFetchOperation(Owner,
                new SyncCompletedHandler(OnCompleted) + completedHandler,
                    userData);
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

        public AGK GetChangesSyncOperation(SyncCompletedHandler completedHandler, SyncItemCompletedHandler itemCompletedHandler, object asyncState)
        {
            ITK notesSyncOperation = GetNoteSyncOperationInner(completedHandler, itemCompletedHandler, asyncState);
            Owner.OHB(notesSyncOperation);
            return notesSyncOperation;
        }

        public ITK GetNoteSyncOperationInner(
            SyncCompletedHandler completedHandler, SyncItemCompletedHandler itemCompletedHandler, object asyncState)
        {
            // OnCompleted is not chained here, so this operation leaves SyncState as it was. With
            // no changed notes the RUK has no children.
            RUK mainSyncOp = new RUK(completedHandler, asyncState);
            IOF note;
            IOF[] changes = base.GetChanges();
            for(int i = 0 ; i <changes.Length; i++)
            {
                note = changes[i];
                mainSyncOp.VF(
                    (AGK)new NoteSyncItemOperation(note,  itemCompletedHandler, asyncState));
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

        void YBI.RemoveAt(int i)
        {
            base.RemoveAt(i);
        }

        /// <summary>
        /// The interface Clear calls base.Clear rather than ListClear and does not reset the sync
        /// state.
        /// </summary>
        void YBI.Clear()
        {
            base.Clear();
        }

        ACI YBI.get_SN(int index)
        {
            return this[index];
        }
    }
}
