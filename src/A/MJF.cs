namespace A {
    using System.Collections.Generic;
    using ZALRELIN.Device;

    internal class MJF : DataItemList<OJF, HYH>, GYH, System.Collections.ICollection, System.Collections.IEnumerable, EHK, CHK, VGK, BHK, HWH {
        
        private LJF owner;
        private ZGK syncState;

        internal MJF(LJF owner) {
            this.owner = owner;
        }

        public AGK Z(ZALRELIN.Device.SyncCompletedHandler completed, object state) {
            SJF task = new SJF(this, completed, state);
            task.IB();
            return task;
        }

        public AGK AB(ZALRELIN.Device.SyncCompletedHandler completed, ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object state) {
            return null;
        }

        internal void NHB() {
            syncState = ZGK.I;
            base.ListClear();
        }

        public HYH I(string path) {
            OJF package = new OJF(owner, path);
            Add(package);
            return package;
        }

        public AGK AB(ZALRELIN.Device.SyncCompletedHandler completed, object state) {
            return null;
        }

        public bool JC(UJL source) {
            return false;
        }

        HYH GYH.OD(string id) { return this.OD(id); }

        /// <summary>
        /// Matches WC ignoring case, so ids that differ only in letter case count as equal; the
        /// first match wins and null means none.
        /// </summary>
        public OJF OD(string id) {
            foreach (HYH item in (IEnumerable<HYH>)this) {
                OJF package = AAG.I(item);
                if (string.Compare(package.WC, id, true) == 0) {
                    return package;
                }
            }
            return null;
        }

        public LJF IGB { get { return owner; } }

        public ZGK SyncState {
            get { return syncState; }
            // The internal setter lets code in this assembly record the outcome of a sync, while
            // outside readers only get the value.
            internal set { syncState = value; }
        }

        public DHK BB { get { return DHK.IB; } }
        public AHK CB { get { return AHK.TB; } }
        void GYH.Clear() { base.Clear(); }

        bool GYH.RN(HYH package) {
            return base.Remove(package);
        }

        void GYH.RemoveAt(int index) {
            base.RemoveAt(index);
        }

        HYH GYH.this[int index] { get { return base[index]; } }
        int VGK.SyncVersion { get { return base.SyncVersion; }}
    }
}
