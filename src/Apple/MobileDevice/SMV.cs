/*
 * Represents one entry in a playlist: a PMV record holding the entry id, the item id and the
 * position, plus a link to a track. JU turns the entry's row state into an add, update or delete
 * operation, and LL hands that operation to the device. The completion handlers call DH when the
 * device reports success.
 */
using System.Diagnostics;

namespace Apple.MobileDevice
{
    internal class SMV : XKQ<SMV.PMV>, KJP, RJP, IKQ, WRN
    {
        public class PMV : NKQ
        {
            public long I;

            public int wb;

            public long Z;

            public void BL(long id, long itemId, int position)
            {
                I = id;
                Z = itemId;
                wb = position;
            }
        }

        private VMV owner;

        private NVV track;

        /// <summary>
        /// While set, updates are not sent and deletes are settled locally; OnAddCompleted clears
        /// it whatever the result.
        /// </summary>
        private bool pending;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isChecked;

        /// <summary>
        /// NL and EX both start as itemId; position is the order within the playlist, as assigned
        /// by the loader.
        /// </summary>
        public SMV(VMV owner, long itemId, int position)
        {
            this.owner = owner;
            QT.BL(itemId, itemId, position);
        }

        public SMV(VMV owner, long itemId)
            : this(owner, itemId, 0)
        {
        }

        /// <summary>
        /// Builds the operation with JU and submits it through the playlist collection's device.
        /// </summary>
        public XJN LL(ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object state)
        {
            YMN sync = JU(itemCompleted, state);
            owner.Owner.Device.AU(sync);
            return sync;
        }

        /// <summary>
        /// Picks the operation from WY. Added gives an add; Modified gives an update unless
        /// pending; Deleted gives a delete unless pending. A pending deleted entry is settled
        /// locally with DH and reported to itemCompleted as Success at once, without a device call.
        /// An Unchanged entry returns null.
        /// </summary>
        internal YMN JU(ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object state)
        {
            KKQ operation = null;
            RKQ rowState = WY;
            if (rowState != RKQ.Added)
            {
                if (rowState != RKQ.Modified)
                {
                    if (rowState == RKQ.Deleted)
                    {
                        if (!pending)
                        {
                            operation = CreateOperation(itemCompleted, state, SRN.Delete, new ZALRELIN.Device.SyncCompletedHandler(OnDeleteCompleted));
                        }
                        else
                        {
                            DH();
                            if (itemCompleted != null)
                            {
                                itemCompleted(this, new ZALRELIN.Device.SyncItemCompletedEventArgs(state, this, PRN.Success, 0, string.Empty, SRN.Delete));
                            }
                        }
                    }
                }
                else if (!pending)
                {
                    operation = CreateOperation(itemCompleted, state, SRN.Update, new ZALRELIN.Device.SyncCompletedHandler(OnUpdateCompleted));
                }
            }
            else
            {
                operation = CreateOperation(itemCompleted, state, SRN.Add, new ZALRELIN.Device.SyncCompletedHandler(OnAddCompleted));
            }

            return operation;
        }

        private KKQ CreateOperation(ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object state, SRN action, ZALRELIN.Device.SyncCompletedHandler completed)
        {
            // RMV gets the entry id, this entry, CanApply (which always allows the operation) and
            // the completion handler for the chosen action.
            KKQ result = new RMV(NL, this, new OMN(CanApply), completed, state, itemCompleted, action);
            return result;
        }

        private bool CanApply(YMN sync, object state)
        {
            return true;
        }

        /// <summary>
        /// pending is reset even on failure; only success calls DH.
        /// </summary>
        private void OnAddCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
        {
            ResetPending();
            if (e.Result == PRN.Success)
            {
                DH();
            }
        }

        private void OnDeleteCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
        {
            if (e.Result == PRN.Success)
            {
                DH();
            }
        }

        private void OnUpdateCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
        {
            if (e.Result == PRN.Success)
            {
                DH();
            }
        }

        private void ResetPending()
        {
            pending = false;
        }

        public VMV Owner
        {
            get { return owner; }
        }

        object RJP.NL
        {
            get { return QT.I; }
        }

        public long NL
        {
            get { return QT.I; }
        }

        public long EX
        {
            get { return QT.Z; }
        }

        /// <summary>
        /// Returns 0 when no track is attached.
        /// </summary>
        public long MediaKey
        {
            get
            {
                if (track != null)
                {
                    return track.JT;
                }

                return 0L;
            }
        }

        object KJP.EX
        {
            get { return QT.Z; }
        }

        public int KX
        {
            get { return QT.wb; }
            set { QT.wb = value; }
        }

        /// <summary>
        /// The setter casts to NVV, so assigning another DNP type throws InvalidCastException.
        /// </summary>
        public DNP FX
        {
            get { return track; }
            set { track = (NVV)value; }
        }

        public bool Checked
        {
            get { return isChecked; }
            set { isChecked = value; }
        }
    }
}
