/*
 * Represents one playlist: a BMV record with its id, title and attributes, plus an OMV of entries.
 * A playlist is either made locally, which gives it a fresh id and the IsNew flag, or wrapped
 * around a record read by QMV.LoadPlaylists. JU turns its row state into at most one device
 * operation. The completion handlers clear IsNew and DeletePending and accept the entry list's
 * changes, and these flags decide whether the next load keeps the playlist as it is or reloads it.
 */
using System;
using System.Drawing;

namespace Apple.MobileDevice
{
    internal class VMV : XKQ<VMV.BMV>, EJP, JNP, RJP, IKQ, WRN
    {
        public class BMV : NKQ
        {
            public long I;

            public string vl;

            public bool vm;

            public bool Z;

            public bool DL;

            public bool LL;

            public long vn;

            public byte[] vo;

            public byte[] vp;

            public FJP vq;

            public DateTime vr;

            public DateTime vs;

            public bool WL;

            public bool QL;

            public int vt;

            public bool vu;

            public SOV vv;

            public string vw;

            public int vx;

            public long vy;

            /// <summary>
            /// Sets the id and title and sets vq to None; vr and vs get the same DateTime.Now
            /// value, so they start equal.
            /// </summary>
            public void BL(long id, string title)
            {
                I = id;
                vl = title;
                vq = FJP.None;
                vr = DateTime.Now;
                vs = vr;
            }
        }

        private QMV owner;

        private OMV items;

        /// <summary>
        /// Starts from (BNP)391; the constructor and the sync handlers then set and clear IsNew and
        /// DeletePending.
        /// </summary>
        private BNP flags = (BNP)391;

        /// <summary>
        /// A local playlist: its id comes from VIV.adk and IsNew is set, so LoadPlaylists keeps it
        /// even without a matching record.
        /// </summary>
        public VMV(QMV owner, string title)
        {
            this.owner = owner;
            items = new OMV(this);
            long id = VIV.adk();
            QT.BL(id, title);
            flags |= BNP.IsNew;
        }

        /// <summary>
        /// Wraps a database record; IsNew is not added, so LoadPlaylists treats the playlist as
        /// existing and may reload its entries.
        /// </summary>
        public VMV(QMV owner, BMV record)
            : base(record)
        {
            this.owner = owner;
            items = new OMV(this);
        }

        /// <summary>
        /// Submits the result of JU through the owning collection's device.
        /// </summary>
        public XJN LL(ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object state)
        {
            YMN sync = JU(itemCompleted, state);
            owner.Device.AU(sync);
            return sync;
        }

        /// <summary>
        /// The QAN is returned even when no operation was created. Added gives an add; Modified
        /// gives an update only if the playlist is not new. For Deleted, a new playlist is settled
        /// locally with DH and reported as Success at once; otherwise DeletePending is set and a
        /// delete is created, and a repeat call while it is pending creates nothing.
        /// </summary>
        public YMN JU(ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object state)
        {
            QAN result = new QAN(null, null, null, state);
            KKQ operation = null;
            RKQ rowState = WY;
            if (rowState != RKQ.Added)
            {
                if (rowState != RKQ.Modified)
                {
                    if (rowState == RKQ.Deleted)
                    {
                        if ((flags & BNP.IsNew) != BNP.IsNew)
                        {
                            if ((flags & BNP.DeletePending) != BNP.DeletePending)
                            {
                                // Set before the operation is built, so a later JU and
                                // LoadPlaylists both see the playlist as already being deleted.
                                flags |= BNP.DeletePending;
                                operation = CreateOperation(itemCompleted, state, SRN.Delete, new ZALRELIN.Device.SyncCompletedHandler(OnDeleteCompleted));
                            }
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
                else if ((flags & BNP.IsNew) != BNP.IsNew)
                {
                    operation = CreateOperation(itemCompleted, state, SRN.Update, new ZALRELIN.Device.SyncCompletedHandler(OnUpdateCompleted));
                }
            }
            else
            {
                operation = CreateOperation(itemCompleted, state, SRN.Add, new ZALRELIN.Device.SyncCompletedHandler(OnAddCompleted));
            }

            result.YV(operation);
            return result;
        }

        private KKQ CreateOperation(ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object state, SRN action, ZALRELIN.Device.SyncCompletedHandler completed)
        {
            RMV operation = new RMV(NL, this, new OMN(CanApply), completed, state, itemCompleted, action);
            // YV receives a string from the DAV table.
            operation.YV = DAV.I(148432);
            return operation;
        }

        private bool CanApply(YMN sync, object state)
        {
            return true;
        }

        /// <summary>
        /// IsNew is cleared whatever the result; entry changes are accepted only on success.
        /// </summary>
        private void OnAddCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
        {
            JU();
            if (e.Result == PRN.Success)
            {
                items.AcceptChanges();
            }
        }

        private void OnUpdateCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
        {
            if (e.Result == PRN.Success)
            {
                items.AcceptChanges();
            }
        }

        /// <summary>
        /// Clears DeletePending on any result, so a later JU can send the delete again after a
        /// failure.
        /// </summary>
        private void OnDeleteCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
        {
            flags &= ~BNP.DeletePending;
        }

        internal void JU()
        {
            flags &= ~BNP.IsNew;
        }

        /// <summary>
        /// Returns null for every type and size.
        /// </summary>
        public XJN FL(GDN type, Size size, ZALRELIN.Device.SyncCompletedHandler completed, object state)
        {
            return null;
        }

        internal QMV Owner
        {
            get { return owner; }
        }

        public long NL
        {
            get { return QT.I; }
        }

        object RJP.NL
        {
            get { return QT.I; }
        }

        public string Title
        {
            get { return QT.vl; }
            set { QT.vl = value; }
        }

        public HNP Category
        {
            get { return HNP.Playlist; }
        }

        public OMV IG
        {
            get { return items; }
        }

        CJP EJP.IG
        {
            get { return IG; }
        }

        public FJP YP
        {
            get { return QT.vq; }
        }

        public BNP GL
        {
            get { return flags; }
        }

        private long EZ
        {
            get { return QT.vn; }
        }

        object EJP.EZ
        {
            get { return QT.vn; }
        }

        /// <summary>
        /// True only when vy is greater than 0.
        /// </summary>
        public bool YX
        {
            get { return QT.vy > 0L; }
        }

        public bool MX
        {
            get { return QT.vm; }
        }

        public bool JX
        {
            get { return QT.Z; }
        }

        public byte[] AX
        {
            get { return QT.vo; }
        }

        public byte[] TX
        {
            get { return QT.vp; }
        }

        public DateTime QW
        {
            get { return QT.vr; }
        }

        public DateTime BW
        {
            get { return QT.vs; }
        }

        public bool HX
        {
            get { return QT.WL; }
        }

        public bool HasOption
        {
            get { return QT.QL; }
        }

        public int ZX
        {
            get { return QT.vt; }
        }

        public bool GX
        {
            get { return QT.vu; }
        }

        public SOV Options
        {
            get { return QT.vv; }
        }
    }
}
