using System;
using System.Collections.Generic;
using ZALRELIN.Device.Protocols;
using ZALRELIN.Device.IOS;

namespace ZALRELIN.Device
{
    internal class NotesCommitOperation : NBF
    {
        private HOF owner;

        private ICollection<NoteSyncItemOperation> syncOps;

        /// <summary>
        /// Keyed by each note's TB, so a note added twice is sent once, using the last IOF stored
        /// for that key.
        /// </summary>
        private Dictionary<int, IOF> mEditedNotes = new Dictionary<int, IOF>();

        public NotesCommitOperation(HOF owner,
            SyncCompletedHandler completedHandler, object asyncState)
            : base(owner.PS.VC, completedHandler, asyncState)
        {
            this.owner = owner;
        }
        public void AddEditedNote(IOF note)
        {
            mEditedNotes[note.TB] = note;
        }

        /// <summary>
        /// Keeps the operations for HB and adds each one whose ZTB.VF is an IOF, skipping the rest.
        /// ops must not be null, since it is enumerated at once.
        /// </summary>
        public void SetSyncOperations(ICollection<NoteSyncItemOperation> ops)
        {
            syncOps = ops;
            foreach (NoteSyncItemOperation op in ops)
            {
                if ((((ZTB)op).VF as IOF) != null)
                {
                    AddEditedNote((IOF)((ZTB)op).VF);
                }
            }
        }


        /// <summary>
        /// Each stored item operation gets the same completion args through ZE before the base
        /// handling runs. Without a SetSyncOperations call, only the base runs.
        /// </summary>
        protected override void HB(SyncCompletedEventArgs e)
        {
            if (syncOps != null)
            {
                foreach (NoteSyncItemOperation op in syncOps)
                {
                    ((KTK)op).ZE(e);
                }
            }
            base.HB(e);
        }

        protected override bool I(object asyncState)
        {
            bool result = true;

            // When Major is 11 or higher the send is skipped and the step counts as successful.
            if (owner.PS.VC.I.I.Major < 11)
            {
                result = SendEditedNotes();
            }
            else
            {
                result = SkipEditedNotes();
            }
            
            return result && base.I(asyncState);
        }

        private bool SkipEditedNotes()
        {
            bool result = true;
            return result;
        }

        /// <summary>
        /// Sends only when BB on the operation returns true; otherwise result stays true. The
        /// handler from FB is disposed after the nested SendEditedNotes returns.
        /// </summary>
        private bool SendEditedNotes()
        {
            bool result = true;
            JBF op = base.VF;
            if (((QBF)op).BB())
            {
                using (KBF msgHandler = op.FB)
                {
                    result &= SendEditedNotes(base.VF, msgHandler);
                }
            }
            return result;
        }

        private bool SendEditedNotes(JBF op, KBF msgHandler)
        {
            bool result = true;
            // An empty mEditedNotes sends nothing and returns true.
            if (mEditedNotes.Count > 0)
            {
                TQK content = BuildEditedNotes();
                MBF msg = new MBF(op,
                    msgHandler.BB(content, 0),
                    new SyncCompletedHandler(OnMessageCompleted), WZF.I);
                result &= UE((ITK)msg);
            }
            return result;
        }

        private void OnMessageCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == IHK.I)
            {
                VQK syncResult = e.SyncResult as VQK;
                if (syncResult != null)
                {
                    if (syncResult.I == WQK.AccessingNotes)
                    {
                        RQK requestType = syncResult.I;
                        if (requestType != null)
                        {
                            if (requestType.Count > 2)
                            {
                                TQK response = requestType[2] as TQK;
                                if (response != null)
                                {
                                    // Every note in every folder is matched by its BT.DB key in
                                    // the response. Notes with an empty key or no entry are left
                                    // as they are.
                                    foreach (NoteFolder album in owner.MW)
                                    {
                                        foreach (IOF track in album.Notes)
                                        {
                                            try
                                            {
                                                if (!string.IsNullOrEmpty(track.BT.DB))
                                                {
                                                    string trackNO = response.GB(track.BT.DB, string.Empty);
                                                    if (!string.IsNullOrEmpty(trackNO))
                                                    {
                                                        int new_track_no = 0;
                                                        try
                                                        {
                                                            // Takes the part after the first '/': "3/12" gives
                                                            // 12. A value with no '/', or a part that is not a
                                                            // number, falls back to the folder's note count, for
                                                            // example 5 for a folder of five notes.
                                                            new_track_no = Int32.Parse(trackNO.Split('/')[1]);
                                                        }
                                                        catch
                                                        {
                                                            new_track_no = album.Notes.Count;
                                                        }
                                                        track.BT.I = new_track_no;
                                                        track.AU();
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // A failure on one note is logged, and the loop goes
                                                // on to the next note.
                                                VPK.I("something wrong happened when accepting changes", ex);
                                            }
                                        }
                                    }
                                }
                                // Runs whenever the reply has more than two entries, even when the
                                // third entry is not a TQK.
                                owner.MW.AcceptChanges();
                            }
                        }
                    }
                }
            }
        }

        private TQK BuildEditedNotes()
        {
            TQK result = new TQK();
            foreach (IOF editedNote in mEditedNotes.Values)
            {
                // Each note becomes a NoteEntityRecord carrying its title, BT.DB as Z, RB and SB
                // as creation and modified times, and DW as content. GPF.I then turns the record,
                // with FAB and the GPF.FPF.NB type, into the key and value added to the result.
                NoteEntityRecord note = new NoteEntityRecord();
                note.Title = editedNote.Title;
                note.Z = editedNote.BT.DB;
                note.CreateTime = editedNote.RB;
                note.ModifiedTime = editedNote.SB;
                note.contentType = VZF.I(24507);
                note.Content = editedNote.DW;
                KeyValuePair<string, object> pair = GPF.I(editedNote.FAB, note, GPF.FPF.NB);
                result.Add(pair.Key, pair.Value);
            }
            return result;
        }
    }
}
