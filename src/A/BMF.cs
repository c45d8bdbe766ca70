/*
 * Holds one playlist row and turns its pending row state into a store operation, with a nested
 * record that carries the stored values. GZ picks Add, Delete or Update from the row state and
 * from the NewItem and SyncModified flags. LB passes the resulting task to the owner's device. The
 * OnAdded, OnUpdated and OnRemoved handlers then clear those flags or accept item changes. Both
 * constructors create the items list and pass this playlist to it.
 */
using System;
using System.Drawing;

namespace A
{
    internal class BMF : VVD<BMF.AMF>, MNH, NJH, DNH, XVD, YJK
    {
        public class AMF : WVD
        {
            public long I;
            public string uf;
            public bool ug;
            public bool Z;
            public bool AB;
            public bool BB;
            public long uh;
            public byte[] ui;
            public byte[] uj;
            public ONH uk;
            public DateTime ul;
            public DateTime um;
            public bool CB;
            public bool DB;
            public int un;
            public bool uo;
            public GFF up;
            public string uq;
            public int ur;
            public long us;

            public AMF()
            { }

            /// <summary>
            /// Both time stamps get the same DateTime.Now reading, so a fresh record starts with ul
            /// equal to um, and uk starts at ONH.None.
            /// </summary>
            public void EB(long id, string title)
            {
                this.I = id;
                this.uf = title;
                this.uk = ONH.None;
                this.ul = DateTime.Now;
                this.um = this.ul;
            }
        }
        private ZLF owner;
        private CMF items;
        private DJH flags = (DJH)391;

        /// <summary>
        /// Used for playlists made locally. The id comes from CKF.abn() and NewItem is set, so GZ
        /// skips Update, and a Removed row is dropped without a store call until OnAdded clears the
        /// flag.
        /// </summary>
        public BMF(ZLF owner, string title)
        {
            this.owner = owner;
            this.items = new CMF(this);
            long id = CKF.abn();
            AQ.EB(id, title);
            this.flags |= DJH.NewItem;
        }

        /// <summary>
        /// Used when loading from the store. The record goes to the base and NewItem stays clear,
        /// so later changes go out as Update or Delete.
        /// </summary>
        public BMF(ZLF owner, BMF.AMF record)
            : base(record)
        {
            this.owner = owner;
            this.items = new CMF(this);
        }

        /// <summary>
        /// Builds the task with GZ and hands it to the owner's device; the caller gets the same
        /// task back to follow it.
        /// </summary>
        public MMK LB(DKK callback, object state)
        {
            RLK task = this.GZ(callback, state);
            this.owner.Device.HZ(task);
            return task;
        }

        public RLK GZ(DKK callback, object state)
        {
            GNK task = new GNK(null, null, null, state);
            HWD operation = VQF.I;
            YVD rowState = base.BU;
            // Any other row state leaves operation as VQF.I, and the returned task carries that
            // value.
            switch (rowState)
            {
                case YVD.Added:
                    operation = this.CreateOperation(callback, state, FKK.Add, new BKK(this.OnAdded));
                    break;
                case YVD.Removed:
                    // A playlist still marked NewItem needs no delete call. It is settled locally
                    // with YQ, and the callback is told Success at once.
                    if ((this.flags & DJH.NewItem) != DJH.NewItem)
                    {
                        // SyncModified marks a delete already in flight. While it is set, another
                        // GZ on the same removed row creates no second Delete; OnRemoved clears
                        // the mark when the result comes back.
                        if ((this.flags & DJH.SyncModified) != DJH.SyncModified)
                        {
                            this.flags |= DJH.SyncModified;
                            operation = this.CreateOperation(callback, state, FKK.Delete, new BKK(this.OnRemoved));
                        }
                    }
                    else
                    {
                        this.YQ();
                        if (callback != null)
                        {
                            callback(this, new EKK(state, this, AKK.Success, 0, string.Empty, FKK.Delete));
                        }
                    }
                    break;
                case YVD.Modified:
                    if ((this.flags & DJH.NewItem) != DJH.NewItem)
                    {
                        operation = this.CreateOperation(callback, state, FKK.Update, new BKK(this.OnUpdated));
                    }
                    break;
            }
            task.UF(operation);
            return task;
        }

        private HWD CreateOperation(DKK callback, object state, FKK kind, BKK handler)
        {
            // The operation is keyed by this playlist's id and runs ExecuteOperation, which
            // returns true. The handler passed in and the caller's callback both go with it.
            IMF operation = new IMF(this.WC, this, new DLK(this.ExecuteOperation), handler, state, callback, kind);
            operation.UF = XNF.I(123534);
            return operation;
        }

        private bool ExecuteOperation(RLK task, object argument)
        {
            return true;
        }

        private void OnAdded(object sender, CKK e)
        {
            // NewItem is cleared whatever the result. Item changes are accepted only on success.
            this.GZ();
            if (e.IB == AKK.Success)
            {
                this.items.AcceptChanges();
            }
        }

        private void OnUpdated(object sender, CKK e)
        {
            if (e.IB == AKK.Success)
            {
                this.items.AcceptChanges();
            }
        }

        /// <summary>
        /// Clears the in-flight mark for both success and failure, so a later GZ on a removed row
        /// creates the Delete again.
        /// </summary>
        private void OnRemoved(object sender, CKK e)
        {
            this.flags &= ~DJH.SyncModified;
        }

        internal void GZ()
        {
            this.flags &= ~DJH.NewItem;
        }

        public MMK YB(VYJ format, Size size, BKK callback, object state)
        {
            return null;
        }

        internal ZLF Owner { get { return this.owner; } }

        public long WC { get { return AQ.I; } }

        object DNH.WC { get { return AQ.I; } }

        public string Title { get { return AQ.uf; } set { AQ.uf = value; } }

        public QJH Category { get { return QJH.Playlist; } }

        public CMF IT { get { return this.items; } }
        PNH MNH.IT { get { return this.items; } }

        public ONH NH { get { return AQ.uk; } }

        public DJH XC { get { return this.flags; } }

        private long TS { get { return AQ.uh; } }

        object MNH.TS { get { return AQ.uh; } }

        /// <summary>
        /// True only for a positive us; zero and negative values give false.
        /// </summary>
        public bool NJ { get { return AQ.us > 0L; } }
        public bool GJ { get { return AQ.ug; } }
        public bool HJ { get { return AQ.Z; } }

        public byte[] IJ { get { return AQ.ui; } }
        public byte[] JJ { get { return AQ.uj; } }

        public DateTime PC { get { return AQ.ul; } }
        public DateTime BD { get { return AQ.um; } }

        public bool KJ { get { return AQ.CB; } }
        public bool IsSpecial { get { return AQ.DB; } }

        public int LJ { get { return AQ.un; } }

        public bool MJ { get { return AQ.uo; } }

        public GFF Kind { get { return AQ.up; } }
    }
}
