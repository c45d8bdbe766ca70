/*
 * Holds the device's calendar list as MCF items, together with the SyncState that LCF reads and
 * sets. GZ(BKK, DKK, object) sorts the items by WN and then by WC, and adds one QCF task for each
 * changed item to a single GNK; LB sends that GNK through manager.HZ. OB and PB return DataHash
 * and SelfManaged only when the context's CR major version is 8 or higher, and None otherwise.
 */
using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.IOS.Calendars
{
    partial class NCF : DataItemList<MCF, QKH>, PKH, ICollection<QKH>, WJK, UJK, QJK, TJK
    {
        LCF manager;

        public NCF(LCF manager)
        {
            this.manager = manager;
        }

        public QKH JB(string title, DateTime startDate, TimeSpan endDate, RKH statusMask)
        {
            MCF rto = new MCF(manager, title, startDate, endDate, statusMask);
            base.Add(rto);

            return rto;
        }

        /// <summary>
        /// Linear scan that returns the first item with a matching WC, or null when none matches.
        /// </summary>
        public QKH UD(int WC)
        {
            foreach (QKH item in this)
            {
                if (((BNH)item).WC == WC)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Starts the load task with FB before returning it. LCF.BB uses this when sync info has
        /// not yet been retrieved.
        /// </summary>
        public MMK KB(BKK callback, object userData)
        {
            RLK task = GZ(callback, userData);
            task.FB();

            return task;
        }

        internal RLK GZ(BKK callback, object userData)
        {
            return new RLK(XNF.I(5148), new DLK(GZ), null, callback, userData);
        }

        public MMK LB(BKK callback, object userData)
        {
            return LB(callback, null, DOF.I);
        }

        public MMK LB(BKK callback, DKK itemCallback, object userData)
        {
            RLK task = GZ(callback, itemCallback, userData);
            manager.HZ(task);

            return task;
        }

        public RLK GZ(BKK callback, DKK itemCallback, object userData)
        {
            GNK task = new GNK(callback, userData);

            // Items with equal WN are ordered by WC, so an item with WC 3 comes before one with WC
            // 7. Sorting first sets the list order that GetChanges reads from.
            this.ListSort(delegate(MCF item, MCF item1)
            {
                int result;
                DateTime dt = item.WN;
                result = dt.CompareTo(item1.WN);
                if (result == 0)
                {
                    result = item.WC.CompareTo(item1.WC);
                }

                return result;

            });

            MCF[] items = GetChanges();
            for (int i = 0; i < items.Length; i++)
            {
                MCF rto = items[i];
                task.UF(rto.GZ(itemCallback, userData));
            }

            return task;
        }

        public VJK OB
        {
            get
            {
                if (manager.Context.NC.CR.Major >= 8)
                {
                    return VJK.DataHash;
                }
                else
                {
                    return VJK.None;
                }
            }
        }

        /// <summary>
        /// Starts at the default RJK value until LCF sets it.
        /// </summary>
        RJK syncState;
        public RJK SyncState
        {
            get
            {
                return syncState;
            }

            set
            {
                syncState = value;
            }
        }

        public SJK PB
        {
            get
            {
                if (manager.Context.NC.CR.Major >= 8)
                {
                    return SJK.SelfManaged;
                }
                else
                {
                    return SJK.None;
                }
            }
        }

        void PKH.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        QKH PKH.get_VL(int index)
        {
            return base[index];
        }


        /// <summary>
        /// Reports base.HZ as the sync version.
        /// </summary>
        int QJK.SyncVersion
        {
            get { return base.HZ; }
        }
    }
}
