/*
 * Wraps a record QT, viewed as ZTP, and owns a TMV list of entries. Its sync task puts its own NNV
 * step first when base.AU holds, then adds the task the entry list collects, and the composite
 * goes to the root's AU. XJ reports the live entry count once the list's sync state is 2, and
 * falls back to the stored count before that.
 */
using System;
using System.Collections.Generic;

namespace A
{
    internal class YMV : XKQ<NLV>, FAP, FSV, IKQ, XJP, WRN
    {
        private JMV root;
        private TMV items;
        internal int sortOrder;

        /// <summary>
        /// Reacts only to change kinds 16, 1 and 2, and calls base.CG only while WY is 2. Every
        /// other change or state is ignored.
        /// </summary>
        private void OnItemChanged(object sender, HKQ args)
        {
            MKQ change = args.I;
            if (change == (MKQ)16 || change == (MKQ)1 || change == (MKQ)2) {
                if (base.WY == (RKQ)2) {
                    base.CG();
                }
            }
        }

        /// <summary>
        /// After the base handling, a state WY of 8 empties the entry list as well.
        /// </summary>
        protected override void CX(MKQ change) {
            base.CX(change);
            if (base.WY == (RKQ)8) {
                items.Clear();
            }
        }

        /// <summary>
        /// This YMN gets only the completion handler and state; PL's result is ignored, and the
        /// task is returned.
        /// </summary>
        public XJN I(ZALRELIN.Device.SyncCompletedHandler completed, object state) {
            YMN task = new YMN(completed, state);
            bool started = task.PL();
            return task;
        }

        /// <summary>
        /// Builds the composite and passes it to the root JMV's AU.
        /// </summary>
        public XJN LL(ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object state) {
            YMN task = this.BuildSyncTask(itemCompleted, state);
            JU.AU(task);
            return task;
        }

        /// <summary>
        /// The outer QAN has no completion handler and uses OAV.I as its state. The entry list's
        /// task is added even when base.AU is false, so entry changes are collected on their own.
        /// </summary>
        internal YMN BuildSyncTask(ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object state) {
            QAN task = new QAN((ZALRELIN.Device.SyncCompletedHandler)null, OAV.I);
            if (base.AU) {
                task.YV(new NNV(this, itemCompleted, state));
            }
            task.YV(IG.BuildSyncTask(null, itemCompleted, state));
            return task;
        }

        /// <summary>
        /// Always throws, so the out parameter is never assigned.
        /// </summary>
        public DTP YR(string name, string detail, LTP kind, ZALRELIN.Device.SyncCompletedHandler completed, out XJN task) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Stops at the first candidate for which CEN.WL with true holds. An empty sequence gives
        /// false, and a null one fails in foreach.
        /// </summary>
        private static bool MatchesAny(string name, IEnumerable<string> candidates) {
            foreach (string candidate in candidates) {
                if (CEN.WL(name, candidate, true)) {
                    return true;
                }
            }
            return false;
        }

        public JMV JU {
            get {
                return root;
            }
        }

        public int NL {
            get {
                return ((ZTP)QT).I;
            }
            set {
                ((ZTP)QT).I = value;
            }
        }

        public string Name {
            get {
                return QT.Z;
            }
            internal set {
                QT.Z = value;
            }
        }

        public string AU {
            get {
                return QT.DL;
            }
            set {
                QT.DL = value;
            }
        }

        /// <summary>
        /// Once the entry list's sync state is 2, the live count wins. For example, a stored 40
        /// with 38 entries loaded gives 38.
        /// </summary>
        public int XJ {
            get {
                if (items.SyncState == (EIN)2) {
                    return IG.Count;
                }
                return ((ZTP)QT).Z;
            }
        }

        public int NJ {
            get {
                return ((ZTP)QT).DL;
            }
        }

        public TMV IG {
            get {
                return items;
            }
        }

        EAP FAP.IG {
            get {
                return items;
            }
        }
    }
}
