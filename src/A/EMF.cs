/*
 * Represents one playlist entry tied to a track id. Its record holds the entry id, the track id
 * and a position, and the outer class turns its row state into a store operation. GZ picks Add,
 * Delete or Update from the row state and isNewItem, and LB hands that operation to the playlist
 * owner's device. The result handlers call YQ on success. The linked track object is kept apart
 * from the record and only feeds TrackKey and QJ.
 */
namespace A
{
    internal class EMF : VVD<EMF.DMF>, NNH, DNH, XVD, YJK
    {
        public class DMF : WVD
        {
            public long I;
            public int uv;
            public long Z;

            public DMF()
            { }

            /// <summary>
            /// The constructor passes the track id as both id and trackId, so WC and OJ agree for
            /// entries built here.
            /// </summary>
            public void EB(long id, long trackId, int position)
            {
                this.I = id;
                this.Z = trackId;
                this.uv = position;
            }
        }
        private BMF playlist;
        private JEF track;
        private bool isNewItem;

        /// <summary>
        /// ZLF passes 0, 1, 2 in load order, while the shorter constructor, used by CMF.JB, always
        /// gives 0.
        /// </summary>
        public EMF(BMF playlist, long trackId, int position)
        {
            this.playlist = playlist;
            AQ.EB(trackId, trackId, position);
        }

        public EMF(BMF playlist, long trackId)
        : this(playlist, trackId, 0)
        { }

        public MMK LB(DKK callback, object state)
        {
            RLK task = this.GZ(callback, state);
            this.playlist.Owner.Device.HZ(task);
            return task;
        }

        /// <summary>
        /// Unlike BMF.GZ, this returns the operation itself rather than wrapping it in a new task;
        /// a state needing no store call returns VQF.I.
        /// </summary>
        internal RLK GZ(DKK callback, object state)
        {
            HWD operation = VQF.I;
            YVD rowState = base.BU;
            switch (rowState)
            {
                case YVD.Added:
                    operation = this.CreateOperation(callback, state, FKK.Add, new BKK(this.OnAdded));
                    break;
                case YVD.Removed:
                    // A new entry that is removed is settled locally with YQ and reported as
                    // Success to the callback, with no store call.
                    if (!this.isNewItem)
                    {
                        operation = this.CreateOperation(callback, state, FKK.Delete, new BKK(this.OnRemoved));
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
                    if (!this.isNewItem)
                    {
                        operation = this.CreateOperation(callback, state, FKK.Update, new BKK(this.OnUpdated));
                    }
                    break;
            }
            return operation;
        }

        private HWD CreateOperation(DKK callback, object state, FKK kind, BKK handler)
        {
            HWD operation = new IMF(this.WC, this, new DLK(this.ExecuteOperation), handler, state, callback, kind);
            return operation;
        }

        private bool ExecuteOperation(RLK task, object argument)
        {
            return true;
        }

        private void OnAdded(object sender, CKK e)
        {
            // isNewItem is cleared whatever the result, while YQ runs only on success.
            this.ResetNewItem();
            if (e.IB == AKK.Success)
            {
                this.YQ();
            }
        }

        private void OnRemoved(object sender, CKK e)
        {
            if (e.IB == AKK.Success)
            {
                this.YQ();
            }
        }

        private void OnUpdated(object sender, CKK e)
        {
            if (e.IB == AKK.Success)
            {
                this.YQ();
            }
        }

        private void ResetNewItem()
        {
            this.isNewItem = false;
        }

        public BMF Playlist {  get { return this.playlist; } }

        object DNH.WC {  get { return AQ.I; } }

        public long WC {  get { return AQ.I; } }

        public long OJ {  get { return AQ.Z; } }

        public long TrackKey
        {
            get
            {
                // Gives 0 while no track has been set through QJ.
                if (this.track != null)
                {
                    return this.track.LQ;
                }
                return 0L;
            }
        }

        object NNH.OJ {  get { return AQ.Z; } }

        public int PJ
        {
            get
            {
                return AQ.uv;
            }
            set
            {
                AQ.uv = value;
            }
        }

        public ZIH QJ
        {
            get
            {
                return this.track;
            }
            set
            {
                // The value passes through XQF.I before it is stored, so the getter returns that
                // result rather than the object given.
                this.track = XQF.I(value);
            }
        }

        public bool Checked { get; set; }
    }
}
