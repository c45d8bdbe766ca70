/*
 * Holds NMF items, either for one QMF list or, through the KMF constructor, for the owner's
 * library, which has no list. JB numbers new items, and LB builds a save operation from the
 * changed items and passes it to the owner's Schedule. Lookups scan in order and return the first
 * match or null.
 */
namespace A
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using ZALRELIN.Device;

    internal class MMF : DataItemList<NMF, ROH>, MOH, ICollection, IEnumerable, WJK, UJK, QJK, TJK
    {
        private KMF owner;
        private QMF list;
        private RJK syncState;
        /// <summary>
        /// Per-collection counter; the first item JB creates gets wl 1.
        /// </summary>
        private int nextOrder;
        private bool isLibrary;

        /// <summary>
        /// The owner comes from the list's GZ, so new items here share the owner's nextItemId
        /// counter.
        /// </summary>
        internal MMF(QMF list)
        {
            this.list = list;
            this.owner = list.GZ;
            this.isLibrary = false;
            this.list = list;
        }

        internal MMF(KMF owner)
        {
            this.owner = owner;
            this.isLibrary = true;
        }

        public MMK KB(BKK callback, object state)
        {
            MMK item = new FJF(this, false, callback, state);
            bool flag = item.FB();
            return item;
        }

        ROH MOH.UD(int id)
        {
            return this.UD(id);
        }

        public NMF UD(int id)
        {
            foreach (NMF nmf in this)
            {
                if (nmf.WC == id)
                {
                    return nmf;
                }
            }
            return null;
        }

        protected override void RJ(DWD change)
        {
            base.RJ(change);
        }

        public MMK LB(BKK callback, object state)
        {
            return this.LB(callback, null, state);
        }

        public MMK LB(BKK callback, DKK progress, object state)
        {
            RLK item = this.CreateSaveOperation(callback, progress, state);
            this.owner.Schedule(item);
            return item;
        }

        /// <summary>
        /// Sorts in place with CompareItems, then adds each changed item's save operation to one
        /// GNK, which is returned unstarted.
        /// </summary>
        internal RLK CreateSaveOperation(BKK callback, DKK progress, object state)
        {
            GNK gank = new GNK(callback, state);
            base.ListSort(new Comparison<NMF>(this.CompareItems));
            NMF[] changes = base.GetChanges();
            for (int i = 0; i < changes.Length; i++)
            {
                NMF nmf = changes[i];
                gank.UF(nmf.GZ(progress, state));
            }
            return gank;
        }

        /// <summary>
        /// Ties on WN fall back to wl, so such items keep the order in which JB created them.
        /// </summary>
        private int CompareItems(NMF first, NMF second)
        {
            int num = first.WN.CompareTo(second.WN);
            if (num == 0)
            {
                num = first.wl.CompareTo(second.wl);
            }
            return num;
        }

        /// <summary>
        /// wl comes from this collection's counter and WC from the owner's shared one. Example: if
        /// the owner's nextItemId is 10, the first item of a new collection gets wl 1 and WC 11. In
        /// the library collection the list is null, so the item gets a null list.
        /// </summary>
        public NMF JB(SOH source, string title, string location)
        {
            NMF item = new NMF(this.list, title, location, source) {
                wl = ++this.nextOrder
            };
            NMF nmf2 = item;
            KMF kmf = this.owner;
            nmf2.WC = ++kmf.nextItemId;
            base.Add(item);
            return item;
        }

        ROH MOH.JB(SOH source, string title, string location)
        {
            return this.JB(source, title, location);
        }

        public VJK OB
        {
            get
            {
                return VJK.AppleDevice;
            }
        }

        public RJK SyncState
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

        /// <summary>
        /// A library collection has no list, so it always reports IPod.
        /// </summary>
        public SJK PB
        {
            get
            {
                if ((this.list != null) && this.list.GZ.Connection.PC.I.EB)
                {
                    return SJK.FileTransferCapable;
                }
                return SJK.IPod;
            }
        }

        public QMF List
        {
            get
            {
                return this.list;
            }
        }

        public bool IsLibrary
        {
            get
            {
                return this.isLibrary;
            }
        }

        void MOH.Clear()
        {
            base.Clear();
        }

        bool MOH.UL(ROH item)
        {
            return base.Remove(item);
        }

        void MOH.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        ROH MOH.this[int index]
        {
            get
            {
                return base[index];
            }
        }

        int QJK.SyncVersion
        {
            get
            {
                return base.HZ;
            }
        }
    }
}
