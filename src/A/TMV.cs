/*
 * Keeps a list of HMV entries that belong either to a YMV owner or directly to a root JMV. New
 * entries get a SortOrder that counts up within this list and an NL id drawn from the root's
 * shared xe counter. Building a sync task first calls ListSort with date-then-SortOrder ordering,
 * then wraps each changed entry's task in one QAN, which goes to the root's AU.
 */
using System;
using System.Collections.Generic;

namespace A
{
    internal class TMV : ZALRELIN.Device.DataItemList<HMV, DTP>, EAP, System.Collections.ICollection, System.Collections.IEnumerable, DRN, CIN, HIN, FIN
    {
        /// <summary>
        /// Always set: it comes from owner.JU or from the root constructor.
        /// </summary>
        private JMV root;
        private YMV owner;
        private EIN syncState;
        private int lastSortOrder;
        private bool isRoot;

        /// <summary>
        /// The root comes from owner.JU, so owner must not be null here.
        /// </summary>
        internal TMV(YMV owner) {
            this.owner = owner;
            root = owner.JU;
            isRoot = false;
            this.owner = owner;
        }

        /// <summary>
        /// A root-level list has no owner, so JU returns null, DL returns 1, and Z builds entries
        /// with a null owner.
        /// </summary>
        internal TMV(JMV root) {
            this.root = root;
            isRoot = true;
        }

        /// <summary>
        /// The PNV loader gets this list and false; PL's result is ignored, and the loader is
        /// returned.
        /// </summary>
        public XJN I(ZALRELIN.Device.SyncCompletedHandler completed, object state) {
            PNV loader = new PNV(this, false, completed, state);
            bool started = loader.PL();
            return loader;
        }

        DTP EAP.UQ(int id) {
            return UQ(id);
        }

        /// <summary>
        /// Returns the first entry whose NL equals id, or null. Every item is cast to HMV during
        /// the scan.
        /// </summary>
        public HMV UQ(int id) {
            foreach (DTP item in (IEnumerable<DTP>)this) {
                HMV entry = (HMV)item;
                if (entry.NL == id) {
                    return entry;
                }
            }
            return null;
        }

        protected override void CX(HKQ change) {
            base.CX(change);
        }

        public XJN LL(ZALRELIN.Device.SyncCompletedHandler completed, object state) {
            return LL(completed, null, state);
        }

        /// <summary>
        /// The task goes to the root's AU, not to the owner, so root lists and owned lists pass
        /// their tasks on the same way.
        /// </summary>
        public XJN LL(ZALRELIN.Device.SyncCompletedHandler completed, ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object state) {
            YMN task = BuildSyncTask(completed, itemCompleted, state);
            root.AU(task);
            return task;
        }

        /// <summary>
        /// ListSort with CompareByDate runs before GetChanges is read, so the changed entries and
        /// their child tasks follow date order, then creation order.
        /// </summary>
        internal YMN BuildSyncTask(ZALRELIN.Device.SyncCompletedHandler completed, ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object state) {
            QAN task = new QAN(completed, state);
            base.ListSort(new Comparison<HMV>(CompareByDate));
            HMV[] changes = base.GetChanges();
            for (int i = 0; i < changes.Length; i++) {
                HMV item = changes[i];
                task.YV(item.BuildSyncTask(itemCompleted, state));
            }
            return task;
        }

        /// <summary>
        /// Entries with equal WJ are ordered by SortOrder. Two entries at the same time with
        /// SortOrder 3 and 5 compare as less than, so the one created first comes first.
        /// </summary>
        private int CompareByDate(HMV first, HMV second) {
            int result;
            DateTime firstDate = first.WJ;
            result = firstDate.CompareTo(second.WJ);
            if (result == 0) {
                result = first.SortOrder.CompareTo(second.SortOrder);
            }
            return result;
        }

        /// <summary>
        /// SortOrder counts within this list, giving 1 for the first Z call and 2 for the second.
        /// NL comes from the root's xe, which is shared by every list under that root: with xe at
        /// 10, the new entry gets 11 and xe becomes 11.
        /// </summary>
        public HMV Z(LTP kind, string name, string detail) {
            HMV item = new HMV(owner, name, detail, kind);
            item.SortOrder = lastSortOrder = lastSortOrder + 1;
            HMV added = item;
            JMV device = root;
            added.NL = device.xe = device.xe + 1;
            Add(item);
            return item;
        }

        DTP EAP.Z(LTP kind, string name, string detail) {
            return this.Z(kind, name, detail);
        }

        public UIN WL {
            get {
                return (UIN)5;
            }
        }

        public EIN SyncState {
            get {
                return syncState;
            }
            internal set {
                syncState = value;
            }
        }

        /// <summary>
        /// Returns 3 when the owner chain's BL flag is set and 1 otherwise, including for a root
        /// list with no owner.
        /// </summary>
        public KIN DL {
            get {
                if (owner != null) {
                    if (owner.JU.JU.ZW.I.BL) {
                        return (KIN)3;
                    }
                }
                return (KIN)1;
            }
        }

        public YMV JU {
            get {
                return owner;
            }
        }

        public bool IsRoot {
            get {
                return isRoot;
            }
        }

        void EAP.Clear() {
            base.Clear();
        }

        bool EAP.UI(DTP item) {
            return base.Remove(item);
        }

        void EAP.RemoveAt(int index) {
            base.RemoveAt(index);
        }

        DTP EAP.this[int index] {
            get {
                return base[index];
            }
        }

        /// <summary>
        /// The sync version is the base list's AU value.
        /// </summary>
        int HIN.SyncVersion {
            get {
                return base.AU;
            }
        }
    }
}
