/*
 * A list of event entries (SBF) for one OBF, exposed through GKH and ICollection<IKH>. KB queues a
 * GCF read on the owner through HZ. When the read finishes, this list's state becomes NeedSynced
 * on success or SyncFailed otherwise, and the same state is copied onto the owner's calendar list.
 * LB collects one JCF for each changed event into a single GNK and queues it on the owner the same
 * way.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Data;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS.Calendars;
using ZALRELIN.Device.IOS.Protocols;

namespace A
{
    internal class RBF : DataItemList<SBF, IKH>, GKH, System.Collections.Generic.ICollection<IKH>, WJK, UJK, QJK, TJK
    {
        private RJK syncState;
        private OBF owner;

        internal RBF(OBF owner)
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

        private void OnReadCompleted(object sender, CKK e)
        {
            if (e.IB == AKK.Comleted)
            {
                this.syncState = RJK.NeedSynced;
            }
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
        /// Creates a new event with a random id and empty alarm and attendee lists, adds it to this
        /// list and returns it.
        /// </summary>
        public IKH JB()
        {
            SBF item = new SBF(this.owner);
            this.Add(item);
            return item;
        }

        /// <summary>
        /// The GKH member returns the typed SBF from UD as an IKH.
        /// </summary>
        IKH GKH.UD(int wc)
        {
            return this.UD(wc);
        }
        /// <summary>
        /// A linear search that returns the first event whose WC matches, or null if none does.
        /// </summary>
        public SBF UD(int wc)
        {
            foreach (IKH obj in this)
            {
                SBF temp = obj as SBF;
                if (temp.WC == wc)
                {
                    return temp;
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
            // The state is copied onto the owner's calendar list (RD), mirroring what QBF does for
            // the events.
            this.owner.RD.SyncState = this.syncState;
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
        /// Puts one JCF into the GNK for each event that GetChanges reports; an unchanged list
        /// gives an empty GNK.
        /// </summary>
        public RLK GZ(BKK callBack, DKK info, object tag)
        {
            GNK callCmd = new GNK(callBack, tag);
            foreach (SBF item in this.GetChanges())
            {
                callCmd.UF(new JCF(item, info, tag));
            }
            return callCmd;
        }

        void GKH.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        IKH GKH.get_VL(int index)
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
