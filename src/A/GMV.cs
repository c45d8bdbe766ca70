/*
 * Keeps the list of ZMV attachments that belong to one HMV. It creates attachments bound to that
 * owner and looks them up by id. It also gathers a sync task for every changed attachment and
 * passes that task up to the owner's root. The explicit QTP members forward to the public members
 * or to the base DataItemList, so both views act on the same items.
 */
using System;
using System.Collections.Generic;

namespace A
{
    internal class GMV : ZALRELIN.Device.DataItemList<ZMV, WTP>, QTP, System.Collections.ICollection, System.Collections.IEnumerable, DRN, CIN, HIN, FIN
    {
        /// <summary>
        /// Every ZMV created here receives this owner. The owner is also the route to the object
        /// that takes sync tasks.
        /// </summary>
        private HMV owner;
        private EIN syncState;

        public GMV(HMV owner) {
            this.owner = owner;
        }

        /// <summary>
        /// Forwards to the public Z, so callers through QTP get the same newly added ZMV.
        /// </summary>
        WTP QTP.Z(string text, string fileName, string extension, ZALRELIN.Device.MediaType mediaType) {
            return this.Z(text, fileName, extension, mediaType);
        }

        /// <summary>
        /// The attachment is added to this list before it is returned, so the caller holds the
        /// instance the list contains.
        /// </summary>
        public ZMV Z(string text, string fileName, string extension, ZALRELIN.Device.MediaType mediaType) {
            ZMV attachment = new ZMV(owner, text, fileName, extension, mediaType);
            Add(attachment);
            return attachment;
        }

        /// <summary>
        /// The SNV loader gets this list and false, and its PL is called before the loader is
        /// returned as the XJN.
        /// </summary>
        public XJN I(ZALRELIN.Device.SyncCompletedHandler completed, object state) {
            SNV loader = new SNV(this, false, completed, state);
            loader.PL();
            return loader;
        }

        /// <summary>
        /// Same as the three-argument overload with no per-item callback.
        /// </summary>
        public XJN LL(ZALRELIN.Device.SyncCompletedHandler completed, object state) {
            return LL(completed, null, state);
        }

        /// <summary>
        /// The composite task is passed to owner.JU.JU.AU, and the same instance goes back to the
        /// caller.
        /// </summary>
        public XJN LL(ZALRELIN.Device.SyncCompletedHandler completed, ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object state)
        {
            YMN task = BuildSyncTask(completed, itemCompleted, state);
            owner.JU.JU.AU(task);
            return task;
        }

        /// <summary>
        /// The completion handler and state go to the outer QAN, and itemCompleted goes to each
        /// attachment's own task. Child tasks keep the order that GetChanges returns. When nothing
        /// has changed, the QAN has no children.
        /// </summary>
        internal YMN BuildSyncTask(ZALRELIN.Device.SyncCompletedHandler completed, ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object state)
        {
            QAN task = new QAN(completed, state);
            ZMV[] changes = base.GetChanges();
            int i = 0;
            while (i < changes.Length)
            {
                ZMV item = changes[i];
                task.YV(item.BuildSyncTask(itemCompleted, state));
                i++;
            }
            return task;
        }

        /// <summary>
        /// Linear scan that returns the first item whose RJP.NL equals id under object.Equals, or
        /// null if none does. The comparison needs the same boxed type: an int 5 matches an
        /// attachment with id 5, but a long 5 does not.
        /// </summary>
        public WTP UQ(object id) {
            foreach (WTP item in (IEnumerable<WTP>)this) {
                if (object.Equals(((RJP)item).NL, id)) {
                    return item;
                }
            }
            return null;
        }

        public HMV JU {
            get {
                return owner;
            }
        }

        /// <summary>
        /// Constant value 5 of UIN for every instance.
        /// </summary>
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
        /// Returns 3 only when the owner chain's BL flag is set. A null owner or a false flag gives
        /// 1.
        /// </summary>
        public KIN DL {
            get {
                if (owner != null) {
                    if (owner.JU.JU.JU.ZW.I.BL) {
                        return (KIN)3;
                    }
                }
                return (KIN)1;
            }
        }

        void QTP.Clear() {
            base.Clear();
        }

        bool QTP.UI(WTP item) {
            return base.Remove(item);
        }

        void QTP.RemoveAt(int index) {
            base.RemoveAt(index);
        }

        WTP QTP.this[int index] {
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
