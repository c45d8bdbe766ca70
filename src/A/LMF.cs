/*
 * Holds the QMF lists of one KMF. KB and HN start list loads, and LB builds a save operation from
 * the changed lists and passes it to the owner's Schedule. GZ() sets listInfo.CB, which makes
 * KMF.TM recount items instead of using the stored count. Lookups scan in order and return the
 * first match or null.
 */
namespace A
{
    using F;
    using System;
    using System.Collections;
    using ZALRELIN.Device;

    internal partial class LMF : DataItemList<QMF, OOH>, NOH, APH, ICollection, IEnumerable, WJK, UJK, QJK, TJK
    {
        private KMF owner;
        private RJK syncState;
        private int changeCount;
        /// <summary>
        /// CB starts true and GZ() sets it true again; KMF.TM reads it.
        /// </summary>
        private TMF listInfo;

        internal LMF(KMF owner)
        {
            this.owner = owner;
            this.listInfo = new TMF();
            this.listInfo.CB = true;
        }

        public MMK KB(BKK callback, object state)
        {
            RLK item = this.GZ(false, callback, state);
            bool flag = item.FB();
            return item;
        }

        /// <summary>
        /// Returns the EJF unstarted; KB and KMF.AB start it.
        /// </summary>
        public RLK GZ(bool incremental, BKK callback, object state)
        {
            return new EJF(this, incremental, callback, state);
        }

        public MMK HN(BKK callback, object state)
        {
            RLK item = this.GZ(callback, state);
            item.FB();
            return item;
        }

        public RLK GZ(BKK callback, object state)
        {
            return new DJF(this, false, callback, state);
        }

        public void GZ()
        {
            this.listInfo.CB = true;
        }

        public MMK LB(BKK callback, object state)
        {
            return this.LB(callback, null, state);
        }

        public MMK LB(BKK callback, DKK progress, object state)
        {
            RLK item = this.GZ(callback, progress, state);
            this.owner.Schedule(item);
            return item;
        }

        /// <summary>
        /// Sorts the whole collection in place with CompareLists, then adds each changed list's own
        /// save operation to one GNK. With no changes the GNK is empty, and it is returned
        /// unstarted.
        /// </summary>
        public RLK GZ(BKK callback, DKK progress, object state)
        {
            GNK gank = new GNK(callback, state);
            base.ListSort(new Comparison<QMF>(this.CompareLists));
            QMF[] changes = base.GetChanges();
            for (int i = 0; i < changes.Length; i++)
            {
                QMF qmf = changes[i];
                gank.UF(qmf.GZ(progress, state));
            }
            return gank;
        }

        /// <summary>
        /// Orders lists by WN, then by wo. A WN still at DateTime.MinValue is replaced by the
        /// latest WN among its IT items and stored on the list, so sorting changes the lists.
        /// Example: items at t1 &lt; t2 give the list WN t2. With no items later than MinValue, WN
        /// stays MinValue and is recomputed on the next comparison; a null IT leaves it unchanged.
        /// </summary>
        private int CompareLists(QMF first, QMF second)
        {
            DateTime minValue;
            if (first.WN == DateTime.MinValue)
            {
                if (first.IT != null)
                {
                    minValue = DateTime.MinValue;
                    foreach (ROH roh in first.IT)
                    {
                        if (roh.WN > minValue)
                        {
                            minValue = roh.WN;
                        }
                    }
                    first.WN = minValue;
                }
            }
            if (second.WN == DateTime.MinValue)
            {
                if (second.IT != null)
                {
                    minValue = DateTime.MinValue;
                    foreach (ROH roh2 in second.IT)
                    {
                        if (roh2.WN > minValue)
                        {
                            minValue = roh2.WN;
                        }
                    }
                    second.WN = minValue;
                }
            }
            int num = first.WN.CompareTo(second.WN);
            if (num == 0)
            {
                num = first.wo.CompareTo(second.wo);
            }
            return num;
        }

        OOH NOH.UD(int id)
        {
            return this.UD(id);
        }

        public QMF UD(int id)
        {
            foreach (QMF qmf in this)
            {
                if (qmf.WC == id)
                {
                    return qmf;
                }
            }
            return null;
        }

        OOH NOH.UD(string[] names)
        {
            return this.UD(names);
        }

        public QMF UD(string[] names)
        {
            foreach (QMF qmf in this)
            {
                if (SUK.I(qmf.HO, names))
                {
                    return qmf;
                }
            }
            return null;
        }

        /// <summary>
        /// Supplies YNF.I(0) as the names and the local current time.
        /// </summary>
        public OOH JB(int kind)
        {
            return this.JB(kind, YNF.I(0), DateTime.Now);
        }

        OOH NOH.JB(int kind, string[] names, DateTime modified)
        {
            return this.JB(kind, names, modified);
        }

        public KMF Owner
        {
            get
            {
                return this.owner;
            }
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
        /// FileTransferCapable only when an owner exists and its connection's PC.I.EB is true; IPod
        /// otherwise.
        /// </summary>
        public SJK PB
        {
            get
            {
                if ((this.owner != null) && this.owner.Connection.PC.I.EB)
                {
                    return SJK.FileTransferCapable;
                }
                return SJK.IPod;
            }
        }

        public TMF GN
        {
            get
            {
                return this.listInfo;
            }
        }

        CPH APH.GN
        {
            get
            {
                return this.listInfo;
            }
        }

        void NOH.Clear()
        {
            base.Clear();
        }

        bool NOH.UL(OOH item)
        {
            return base.Remove(item);
        }

        void NOH.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        OOH NOH.this[int index]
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
