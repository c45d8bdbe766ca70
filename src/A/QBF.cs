/*
 * A list of calendar entries (PBF) for one OBF, exposed through FKH and ICollection<DKH>. KB and
 * LB do not contact the device themselves: they build GCF or GNK commands and queue them on the
 * owner through HZ. When the read finishes, the handler sets this list's state to NeedSynced on
 * success or SyncFailed otherwise, and copies that state onto the owner's event list, so both
 * lists report the same state.
 */
using System;
using System.Collections.Generic;

using ZALRELIN.Data;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS.Calendars;
using ZALRELIN.Device.IOS.Protocols;

namespace A
{
    internal class QBF : DataItemList<PBF, DKH>, FKH, System.Collections.Generic.ICollection<DKH>, WJK, UJK, QJK, TJK
    {
        private OBF owner;
        private RJK syncState;

        internal QBF(OBF owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Resets the state to NotSynced and empties the list.
        /// </summary>
        internal void GZ()
        {
            this.syncState = RJK.NotSynced;
            this.ListClear();
        }

        public VJK OB
        {
            get { return VJK.IOSDevice; }
        }

        public RJK SyncState
        {
            get { return this.syncState; }
            internal set { this.syncState = value; }
        }

        public SJK PB
        {
            get
            {
                return SJK.Bidirectional;
            }
        }

        /// <summary>
        /// Creates a new calendar with a random id, adds it to this list and returns it.
        /// </summary>
        public DKH JB()
        {
            PBF calendar = new PBF(this.owner);
            this.Add(calendar);
            return calendar;
        }

        /// <summary>
        /// A linear search that returns the first entry whose WC matches, or null if none does.
        /// </summary>
        public DKH UD(int id)
        {
            foreach (DKH item in this)
            {
                PBF calendar = item as PBF;
                if (calendar.WC == id)
                {
                    return calendar;
                }
            }
            return null;
        }

        public MMK KB(BKK callBack, object tag)
        {
            QFB command = this.GZ(callBack, tag);
            this.owner.HZ((RLK)command);
            return command;
        }

        public QFB GZ(BKK callBack, object tag)
        {
            // SetItemss_2 is combined ahead of the caller's callback, so the state is set before
            // the caller is notified.
            GCF command = new GCF(this.owner, (BKK)Delegate.Combine(new BKK(this.SetItemss_2), callBack), tag);
            return command;
        }

        private void SetItemss_2(object sender, CKK e)
        {
            if (e.IB == AKK.Comleted)
            {
                this.syncState = RJK.NeedSynced;
            }
            else
            {
                this.syncState = RJK.SyncFailed;
            }
            // The same state is copied onto the owner's event list (QD).
            this.owner.QD.SyncState = this.syncState;
        }

        public MMK LB(BKK callBack, object tag)
        {
            return this.LB(callBack, null, tag);
        }

        public MMK LB(BKK callBack, DKK info, object tag)
        {
            RLK cmd = this.GZ(callBack, info, tag);
            this.owner.HZ(cmd);
            return cmd;
        }

        /// <summary>
        /// Puts one JCF into the GNK for each calendar that GetChanges reports. For example, two
        /// edited calendars give two JCF commands, and an unchanged list gives an empty GNK.
        /// </summary>
        public RLK GZ(BKK callBack, DKK info, object tag)
        {
            GNK callCmd = new GNK(callBack, tag);
            foreach (PBF item in this.GetChanges())
            {
                callCmd.UF(new JCF(item, info, tag));
            }
            return callCmd;
        }

        void FKH.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        DKH FKH.get_VL(int index)
        {
            return this[index];
        }

        /// <summary>
        /// For QJK, the sync version is this list's own HZ value.
        /// </summary>
        int QJK.SyncVersion
        {
            get { return this.HZ; }
        }
    }
}
