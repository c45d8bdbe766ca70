using System.Collections.Generic;
using ZALRELIN.Device;
using ZALRELIN.Device.Protocols;
using ZALRELIN.Device.IOS;

namespace ZALRELIN.Device
{
    internal class NotesFetchOperation : NBF
    {
        private HOF owner;

        /// <summary>
        /// Filled by OnMessageCompleted across both replies and keyed by arrival order.
        /// </summary>
        private Dictionary<int, NoteEntityRecord> mAlbumInfo = new Dictionary<int, NoteEntityRecord>();

        public NotesFetchOperation(HOF owner,
            SyncCompletedHandler completedHandler, object asyncState)
            : base(owner.PS.VC, completedHandler, asyncState)
        {
            this.owner = owner;
        }

        protected override bool I(object asyncState)
        {
            bool opSuccess = true;
            JBF op = base.VF;
            if (((QBF)op).BB())
            {
                using(KBF msgHandler = op.FB)
                {
                    List<MBF> msgList = new List<MBF>(4);
                    msgList.Add(new MBF(op, msgHandler.CB,
                        new SyncCompletedHandler(OnMessageCompleted), WZF.I));
                    msgList.Add(new MBF(op, msgHandler.DB,
                        new SyncCompletedHandler(OnMessageCompleted), WZF.I));
                    foreach (MBF msg in msgList)
                    {
                        // The &= keeps the loop going after a failed send, so the second message
                        // is still sent and opSuccess ends false if either send failed.
                        opSuccess &= UE((ITK)msg);
                    }
                }
                ParseRscInfoList();
            }
            return opSuccess;
        }

        private void ParseRscInfoList()
        {
            // Existing folders are dropped first, so afterwards the notes live only under the one
            // new folder, named by a VZF string.
            owner.MW.ListClear();

            NoteFolder artist = owner.MW.Add(VZF.I(20963));
            foreach (NoteEntityRecord albumInfoEntry in mAlbumInfo.Values)
            {
                IOF note = new IOF(owner, albumInfoEntry);
                artist.Notes.ListAdd(note);
                note.AU();
            }
            owner.MW.AcceptChanges();
        }

        private void OnMessageCompleted(object sender, SyncCompletedEventArgs e)
        {
            VQK syncResult = e.SyncResult as VQK;
            if (e.Result == IHK.I)
            {
                if (syncResult != null)
                {
                    if (syncResult.I == WQK.AccessingNotes)
                    {
                        if (syncResult.I.Count > 2)
                        {
                            TQK rscInfoListInfo = syncResult.I[2] as TQK;
                            if (rscInfoListInfo != null)
                            {
                                ARK mp = new ARK();
                                foreach (KeyValuePair<string, object> pair in rscInfoListInfo)
                                {
                                    GPF.FPF mediaType = GPF.I(pair);
                                    // Only pairs whose GPF.I type is GPF.FPF.NB are kept; every
                                    // other type is skipped.
                                    if (mediaType != GPF.FPF.NB)
                                    {
                                        continue;
                                    }

                                    NoteEntityRecord albumInfo = (NoteEntityRecord)mp.I(pair.Value, typeof(NoteEntityRecord));
                                    albumInfo.Z = pair.Key;
                                    // The key is the current count, so records are numbered 0, 1,
                                    // 2 in arrival order across both replies, while pair.Key is
                                    // kept in Z.
                                    albumInfo.I = mAlbumInfo.Count;
                                    mAlbumInfo.Add(albumInfo.I, albumInfo);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
