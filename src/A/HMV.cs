/*
 * Models one entry backed by a record QT, viewed as HTP, and owns its list of attachments. When it
 * syncs, it builds a composite task: its own INV step comes first when base.AU holds, followed by
 * whatever the attachment list collects. The composite is passed to the owner's JU, so this entry
 * and its attachments go out as one unit.
 */
using System;
using System.Globalization;

namespace A
{
    internal partial class HMV : XKQ<XLV>, DTP, FSV, UAP, IKQ, XJP, WRN
    {
        private YMV owner;
        private GMV attachments;
        internal int SortOrder;

        /// <summary>
        /// After the base handling, a state WY of 8 empties the attachment list as well.
        /// </summary>
        protected override void CX(MKQ change) {
            base.CX(change);
            if (base.WY == (RKQ)8) {
                attachments.Clear();
            }
        }

        /// <summary>
        /// Builds the composite task and passes it to owner.JU.AU, returning that same task.
        /// </summary>
        public XJN LL(ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object state) {
            YMN task = BuildSyncTask(itemCompleted, state);
            owner.JU.AU(task);
            return task;
        }

        /// <summary>
        /// The outer QAN has no completion handler and uses OAV.I as its state. The attachments'
        /// task is appended even when base.AU is false, so attachment changes are collected on
        /// their own.
        /// </summary>
        internal YMN BuildSyncTask(ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object state) {
            QAN task = new QAN((ZALRELIN.Device.SyncCompletedHandler)null, OAV.I);
            if (base.AU) {
                task.YV(new INV(this, itemCompleted, state));
            }
            task.YV(attachments.BuildSyncTask(null, itemCompleted, state));
            return task;
        }

        public YMV JU {
            get {
                return owner;
            }
        }

        public string CM {
            get {
                return ((HTP)QT).DL;
            }
            // Trailing semicolons are removed before storing, so "a;b;;" is saved as "a;b". Null
            // or empty values are stored as they are.
            set {
                if (!string.IsNullOrEmpty(value)) {
                    value = value.TrimEnd(';');
                }
                ((HTP)QT).DL = value;
            }
        }

        public string DJ {
            get {
                return ((HTP)QT).Z;
            }
            set {
                ((HTP)QT).Z = value;
            }
        }

        public DateTime WJ {
            get {
                return ((HTP)QT).I;
            }
            set {
                ((HTP)QT).I = value;
            }
        }

        /// <summary>
        /// The invariant culture keeps the text free of grouping and culture-specific digits, so
        /// 1234 always becomes "1234".
        /// </summary>
        string UAP.BJ {
            get {
                int id = BJ;
                return id.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// A non-negative stored value is returned directly. A negative one falls back to the
        /// owner's NL: with QT.Z at -1 and owner.NL at 7 the result is 7. With no owner, the
        /// negative value itself comes back.
        /// </summary>
        public int VJ {
            get {
                int id = QT.Z;
                if (id >= 0) {
                    return id;
                }
                if (owner != null) {
                    return owner.NL;
                }
                return id;
            }
            // Writes the raw value, so storing a negative number brings back the owner fallback on
            // the next read.
            set {
                QT.Z = value;
            }
        }

        /// <summary>
        /// The interface view and the internal XG below return the same attachments instance.
        /// </summary>
        QTP DTP.XG {
            get {
                return attachments;
            }
        }

        internal GMV XG {
            get {
                return attachments;
            }
        }
    }
}
