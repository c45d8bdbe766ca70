/*
 * Models one installed package on the device and the tasks that act on it. Its data sits in the
 * NJF record BT, which a path or an import fills in. flags carries EMB while an import runs and
 * DMB for a pending state that AF and import completion consult. Reading opens the package file on
 * the device, fetching it first when absent, while copying, artwork writing and importing each
 * start a task and return it.
 */
namespace A {
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using WUL.Zip;
    using ZALRELIN.Device;

    internal class OJF : GTB<OJF.NJF>, HYH, JXH, IXH, GXH, FXH, HXH, FWH, GHK, KXH, RBI {
        private static readonly string IdPrefix = VZF.I(190);
        private LJF owner;
        private QXH flags;
        /// <summary>
        /// Artwork bytes filled in by RJF during import; WriteArtwork falls back to a TJF step
        /// while this is null.
        /// </summary>
        internal byte[] v;

        public OJF(LJF owner) {
            this.owner = owner;
        }

        public OJF(LJF owner, string path) {
            this.owner = owner;
            // Fills the name, extension and title fields from path; a null or empty path leaves
            // the NJF defaults.
            BT.EB(path);
        }

        internal void ClearPending() {
            flags &= ~QXH.DMB;
        }

        protected void OnJD(System.EventArgs e) {
            // Copying the event to a local first keeps an unsubscribe between the null check and
            // the call from causing a NullReferenceException.
            System.EventHandler handler = JD;
            if (handler != null) {
                handler(this, e);
            }
        }

        protected void OnKD(System.EventArgs e) {
            System.EventHandler handler = KD;
            if (handler != null) {
                handler(this, e);
            }
        }

        public ITK AF(ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object state) {
            // Only status IWH.PHB does work. With DMB set the package reloads itself through AU
            // and returns null; otherwise an unstarted WJF load task is returned. Every other
            // status returns null.
            IWH status = this.FAB;
            if (status == IWH.PHB) {
                if ((this.flags & QXH.DMB) == QXH.DMB) {
                    AU();
                } else {
                    return new WJF(this, itemCompleted, new ZALRELIN.Device.SyncCompletedHandler(this.OnLoadCompleted), state);
                }
            }
            return null;
        }

        public AGK AB(ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object state) {
            // AF builds the task, and it is started here only when one exists, so callers get null
            // on the paths that need no task.
            ITK task = AF(itemCompleted, state);
            if ((object)task != null) {
                bool started = task.IB();
            }
            return task;
        }

        private void OnLoadCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e) {
            if (((ZALRELIN.Device.AsyncTaskCompletedEventArgs)e).IsSuccessCompleted) {
                AU();
            }
        }

        private void OnImportCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e) {
            // EMB is cleared on every completion, while DMB is cleared and AU called only on
            // success.
            this.flags &= ~QXH.EMB;
            if (((ZALRELIN.Device.AsyncTaskCompletedEventArgs)e).IsSuccessCompleted) {
                this.ClearPending();
                AU();
            }
        }

        public AGK GB(UJL source, ZALRELIN.Device.SyncCompletedHandler completed, object state) {
            return GB(source, JYH.IB, KYH.IB, completed, state);
        }

        public AGK GB(UJL source, JYH mode, KYH option, ZALRELIN.Device.SyncCompletedHandler completed, object state) {
            // EMB marks the import as running before the task starts. OnImportCompleted is
            // combined first, so flags are updated before the caller's handler runs.
            this.flags |= QXH.EMB;
            ZALRELIN.Device.SyncCompletedHandler handler = YZF.I(System.Delegate.Combine(new ZALRELIN.Device.SyncCompletedHandler(this.OnImportCompleted), completed));
            RJF import = new RJF(this, source, handler, state);
            bool started = import.IB();
            return import;

        }

        public Stream EB(ZIL mode, System.IO.FileOptions options) {
            // The fast path opens the file when it already exists on the device. Otherwise an FZE
            // fetch runs synchronously and the file is opened only if BE reports success; if not,
            // LUD is thrown for the path.
            string path = GAG.I(VZF.I(138), WC, VZF.I(181));
            XYE connection = IGB.PS.VC;
            if (connection.I.FB(path) == true) {
                return connection.I.DB(path, mode, options);
            }
            FZE fetch = new FZE(connection, this.WC, (ZALRELIN.Device.SyncCompletedHandler)null, WZF.I);
            ((ITK)fetch).IB();
            if (((KTK)fetch).BE() == true) {
                return connection.I.DB(path, mode, options);
            }
            throw new LUD(path);
        }

        public AGK FB(YIL target, ZALRELIN.Device.SyncCompletedHandler completed, object state) {
            QJF copy = new QJF(this, target, completed, state);
            bool started = copy.IB();
            return copy;
        }

        public AGK HB(YIL target, Size size, ZALRELIN.Device.SyncCompletedHandler completed, object state) {
            // Wraps WriteArtwork in a generic task with an empty name, passes target and size
            // through, and starts it before returning.
            ITK task = ITK.VF<YIL, Size>(string.Empty, new IUK<YIL, Size>(WriteArtwork), target, size, completed, state);
            bool started = task.IB();
            return task;
        }

        private bool WriteArtwork(ITK parent, YIL target, Size size) {
            bool result = false;
            // With no cached bytes a TJF step runs as a child first; if v is still null
            // afterwards, result is that child's outcome.
            if (v == null) {
                result = parent.UE((ITK)new TJF(this, null, WZF.I));
            }
            if (v != null) {
                using (Stream output = target.FF(System.IO.FileOptions.SequentialScan)) {
                    // Success needs the whole array written: the count returned by KSK.AB must
                    // equal the array length.
                    result = KSK.AB(output, v, 0, (int)FAG.I(v)) == (int)FAG.I(v);
                }
            }
            return result;
        }

        public AGK IB(UJL source, ZALRELIN.Device.SyncCompletedHandler completed, object state) {
            return null;
        }

        public LJF IGB { get { return owner; } }

        public string Title {
            get { return BT.Z; }
            set { BT.Z = value; }
        }

        public string NB { get { return BT.DB; } }
        public PXH JB { get { return PXH.CB; } }
        public System.DateTime RB { get { return BT.z; } }
        public System.DateTime SB { get { return BT.ai; } }
        public string WC { get { return BT.x; } }
        public string XC { get { return BT.Z; } }
        public string KB { get { return BT.BB; } }
        public string MB { get { return BT.CB; } }
        public string LB { get { return BT.AB; } }

        public string NHB {
            get {
                string value = BT.GB;
                if (string.IsNullOrEmpty(value) == false) {
                    // Returns the 36 characters right after IdPrefix. GB must hold at least that
                    // many after the prefix or Substring throws, and any other value gives an
                    // empty string.
                    if (value.StartsWith(IdPrefix)) {
                        return value.Substring(IdPrefix.Length, 36);
                    }
                }
                return string.Empty;
            }
        }

        public string YC { get { return BT.y; } }
        public string ZC { get { return BT.FB; } }
        public int AD { get { return BT.aa; } }
        public long QB { get { return BT.ae; } }
        public long BD { get { return BT.ac; } }
        public long CD { get { return BT.ad; } }
        public long DD { get { return BT.af; } }
        public int TB { get { return BT.I; } }
        public QXH OB { get { return flags; } }
        public IYH ED { get { return BT.ag; } }
        /// <summary>
        /// Each of these tests a single bit of ED, so several can be true at once.
        /// </summary>
        public bool FD { get { return (this.ED & IYH.JMB) == IYH.JMB; } }
        public bool IsFlagged { get { return (this.ED & IYH.NMB) == IYH.NMB; } }
        public bool IsBoot { get { return false; } }
        public bool OHB { get { return (this.ED & IYH.KMB) == IYH.KMB; } }
        public bool PHB { get { return (this.ED & IYH.LMB) == IYH.LMB; } }
        public ZALRELIN.Device.MediaType PB { get { return (ZALRELIN.Device.MediaType)8; } }

        public System.Collections.Generic.IDictionary<string, string> GD {
            get {
                return BT.ab;
            }
        }

        public event System.EventHandler JD;

        public event System.EventHandler KD;

        public class NJF:HTB {
            public int
                I,
                aa;
            public string
                x,
                Z,
                AB,
                BB,
                CB,
                DB,
                y,
                FB,
                GB;
            public long
                ac,
                ad,
                ae,
                af;
            public System.Collections.Generic.Dictionary<string, string>
                ab;
            public System.DateTime
                z;
            public IYH
                ag;
            public bool
                ah;
            public System.DateTime
                ai;
            public NJF() {
                // CB defaults to VZF.I(131), the same entry LJF lists as its format, and ab starts
                // as an empty dictionary.
                this.CB = VZF.I(131);
                this.ab = new System.Collections.Generic.Dictionary<string, string>();
            }

            public void EB(string path) {
                if (string.IsNullOrEmpty(path) == false) {
                    this.BB = RPK.I(path);
                    this.CB = RPK.CB(path);
                    this.Z = RPK.Z(path);
                    this.DB = HQK.I(this.BB);
                }
            }
        }
    }
}
