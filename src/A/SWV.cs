/*
 * Represents one app on the device. Its data lives in a nested PWV record, reached through QT,
 * which MWV, RWV and NWV fill in and most properties read back. It starts tasks for removal (JWV),
 * installation (NWV), copying the app archive (XWV) and saving its icon. It keeps a bit-set state
 * in which bit 16 marks a running install and bit 8 is a flag that skips removal and is cleared
 * after a successful install. Its two events use lock-free subscription.
 */
namespace A {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using ZALRELIN.Device;
    
    
    internal class SWV : XKQ<SWV.PWV>, ENP, CXP, FXP, IKQ, WRN, XJP {
        
        private VWV category;
        
        /// <summary>
        /// Bit set: 16 is set when an install starts and cleared when it ends; 8 is cleared only by
        /// a successful install and, while set, makes removal call DH instead of creating a task.
        /// </summary>
        private BNP state;
        
        private System.EventHandler aqHandler;
        
        private System.EventHandler tqHandler;
        
        /// <summary>
        /// Mutable data record whose public fields are written directly by the list and install
        /// tasks; WL starts at DAV.I(1) and l starts as an empty dictionary.
        /// </summary>
        public class PWV : NKQ
        {

            public int I;

            public string g;

            public string Z;

            public string DL;

            public string LL;

            public string QL;

            /// <summary>
            /// Icon bytes from the device listing or from the package's icon entry; SaveIcon writes
            /// them out unchanged.
            /// </summary>
            public byte[] h;

            public string i;

            public System.DateTime j;

            public string VL;

            /// <summary>
            /// Build number parsed from package metadata; it is 0 when the build string is not an
            /// integer.
            /// </summary>
            public int k;

            public long m;

            public long n;

            /// <summary>
            /// Size: the package length on install, or on refresh the reported value, with RWV's
            /// fallback table used for system apps reporting zero or less.
            /// </summary>
            public long o;

            public long p;

            /// <summary>
            /// Flag bits read by RQ (2), AU (4), TU (8), JU (16) and JWV (0x80); MWV also sets 0x40
            /// for apps that are not system apps.
            /// </summary>
            public UNP q;

            public bool r;

            public System.DateTime s;
            public string WL;

            public System.Collections.Generic.Dictionary<string, string> l;
            public PWV()
            {
                this.WL = DAV.I(1);
                this.l = new System.Collections.Generic.Dictionary<string, string>();
            }
            
            /// <summary>
            /// Splits a path into file name, extension without the dot, and base name, then derives
            /// QL from the file name. A null or empty path leaves every field as it was, including
            /// the default extension. Example: dir/game.pkg gives LL = game.pkg, WL = pkg and Z =
            /// game.
            /// </summary>
            public void BL(string path) {
                if ((string.IsNullOrEmpty(path) == false)) {
                    this.LL = System.IO.Path.GetFileName(path);
                    this.WL = System.IO.Path.GetExtension(path).TrimStart('.');
                    this.Z = System.IO.Path.GetFileNameWithoutExtension(path);
                    this.QL = YKN.I(this.LL);
                }
            }
        }
        
        public SWV(VWV category) {
            this.category = category;
        }
        
        /// <summary>
        /// Used for apps created from a local file path, as OWV.Z does.
        /// </summary>
        public SWV(VWV category, string path) {
            this.category = category;
            QT.BL(path);
        }
        
        /// <summary>
        /// Clears only bit 8 and keeps every other bit of the state.
        /// </summary>
        internal void ClearStateFlag() {
            this.state = ((BNP)(((int)(this.state) 
                        & ((int)(~(8))))));
        }
        
        /// <summary>
        /// The handler is copied into a local before the null check, so a concurrent unsubscribe
        /// cannot null it between the check and the call.
        /// </summary>
        protected void RaiseAQ(System.EventArgs e) {
            System.EventHandler handler = this.aqHandler;
            if ((handler != null)) {
                handler(this, e);
            }
        }
        
        protected void RaiseTQ(System.EventArgs e) {
            System.EventHandler handler = this.tqHandler;
            if ((handler != null)) {
                handler(this, e);
            }
        }
        
        /// <summary>
        /// Returns null unless WY equals RKQ 8. When state bit 8 is set, it calls DH and returns
        /// null instead of removing. Otherwise it creates a JWV task without starting it, with
        /// OnRemoveCompleted as its completion handler.
        /// </summary>
        public YMN CreateRemoveTask(ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object userState) {
            RKQ itemState = this.WY;
            if ((itemState != ((RKQ)(8)))) {
                return null;
            }
            if ((((int)(this.state) 
                        & 8) 
                        == 8)) {
                DH();
                return null;
            }
            return new JWV(this, itemCompleted, new ZALRELIN.Device.SyncCompletedHandler(this.OnRemoveCompleted), userState);
        }
        
        /// <summary>
        /// Starts the removal task only when one was created; callers get null when removal was
        /// skipped.
        /// </summary>
        public XJN LL(ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object userState) {
            YMN task = CreateRemoveTask(itemCompleted, userState);
            if ((task != null)) {
                task.PL();
            }
            return task;
        }

        /// <summary>
        /// DH runs only after a successful removal; a failed one leaves the app as it was.
        /// </summary>
        private void OnRemoveCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e) {
            if (((ZALRELIN.Device.AsyncTaskCompletedEventArgs)(e)).IsSuccessCompleted) {
                DH();
            }
        }
        
        /// <summary>
        /// Bit 16 is cleared on both success and failure; bit 8 is cleared only on success.
        /// </summary>
        private void OnInstallCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e) {
            this.state = ((BNP)(((int)(this.state) 
                        & ((int)(~(16))))));
            if (((ZALRELIN.Device.AsyncTaskCompletedEventArgs)(e)).IsSuccessCompleted) {
                ClearStateFlag();
                DH();
            }
        }
        
        public XJN KL(KDN package, ZALRELIN.Device.SyncCompletedHandler completed, object userState) {
            return KL(package, ((DIP)(0)), ((LIP)(0)), completed, userState);
        }
        
        /// <summary>
        /// Bit 16 is set before the task starts. Delegate.Combine puts OnInstallCompleted first, so
        /// the state bits are updated before the caller's completed handler runs.
        /// </summary>
        public XJN KL(KDN package, DIP option, LIP mode, ZALRELIN.Device.SyncCompletedHandler completed, object userState) {
            this.state = ((BNP)(((int)(this.state) 
                        | 16)));
            NWV task = new NWV(this, package, PAV.I(System.Delegate.Combine(new ZALRELIN.Device.SyncCompletedHandler(this.OnInstallCompleted), completed)), userState);
            task.PL();
            return task;
        }
        
        /// <summary>
        /// Opens the app's archive at a path built around BQ. When the file is absent, an MLL task
        /// keyed by BQ is started, and the file is opened only when that task's VB check passes;
        /// otherwise XOB is thrown with the path.
        /// </summary>
        public System.IO.Stream YL(AKN access, System.IO.FileOptions options) {
            string remotePath = VAV.I(DAV.I(8), this.BQ, DAV.I(51));
            JVL connection = this.Category.JU.ZW;
            if (connection.I.OL(remotePath)) {
                return connection.I.QL(remotePath, access, options);
            }
            MLL archiveTask = new MLL(connection, this.BQ, null, OAV.I);
            ((YMN)(archiveTask)).PL();
            if (((KMN)(archiveTask)).VB()) {
                return connection.I.QL(remotePath, access, options);
            }
            throw new XOB(remotePath);
        }
        
        public XJN EL(GDN target, ZALRELIN.Device.SyncCompletedHandler completed, object userState) {
            XWV task = new XWV(this, target, completed, userState);
            task.PL();
            return task;
        }
        
        public XJN FL(GDN target, System.Drawing.Size size, ZALRELIN.Device.SyncCompletedHandler completed, object userState) {
            // The icon save runs as a generic task that calls SaveIcon with the target and size.
            YMN task = YMN.YV(string.Empty, new KRN<GDN, System.Drawing.Size>(this.SaveIcon), target, size, completed, userState);
            task.PL();
            return task;
        }
        
        /// <summary>
        /// Succeeds only when an icon exists and every byte was written; a null icon returns false
        /// without opening the target.
        /// </summary>
        private bool SaveIcon(YMN task, GDN target, System.Drawing.Size size) {
            bool saved = false;
            byte[] icon = this.OQ;
            if ((icon != null)) {
                using (System.IO.Stream output = target.ZL(System.IO.FileOptions.SequentialScan)) {
                    saved = (QDN.DL(output, icon, 0, ((int)(icon.Length))) 
                                == ((int)(icon.Length)));
                }
            }
            return saved;
        }
        
        public XJN UL(KDN package, ZALRELIN.Device.SyncCompletedHandler completed, object userState) {
            return null;
        }
        
        public VWV Category {
            get {
                return this.category;
            }
        }
        
        /// <summary>
        /// DW and VQ both read the same name field, Z; only DW can set it.
        /// </summary>
        public string DW {
            get {
                return this.QT.Z;
            }
            set {
                this.QT.Z = value;
            }
        }
        
        public string ZL {
            get {
                return this.QT.QL;
            }
        }
        
        public QNP JL {
            get {
                return ((QNP)(1));
            }
        }
        
        public System.DateTime QW {
            get {
                return this.QT.j;
            }
        }
        
        public System.DateTime BW {
            get {
                return this.QT.s;
            }
        }
        
        public string BQ {
            get {
                return this.QT.g;
            }
        }
        
        public string VQ {
            get {
                return this.QT.Z;
            }
        }
        
        public string AL {
            get {
                return this.QT.LL;
            }
        }
        
        public string HL {
            get {
                return this.QT.WL;
            }
        }
        
        public byte[] OQ {
            get {
                return this.QT.h;
            }
        }
        
        public string TL {
            get {
                return this.QT.DL;
            }
        }
        
        public string PQ {
            get {
                return this.QT.i;
            }
        }
        
        public string XL {
            get {
                return this.QT.VL;
            }
        }
        
        public int SQ {
            get {
                return this.QT.k;
            }
        }
        
        public long WW {
            get {
                return this.QT.o;
            }
        }
        
        public long XQ {
            get {
                return this.QT.m;
            }
        }
        
        public long IL {
            get {
                return this.QT.n;
            }
        }
        
        public long NQ {
            get {
                return this.QT.p;
            }
        }
        
        public int NL {
            get {
                return this.QT.I;
            }
        }
        
        public BNP GL {
            get {
                return this.state;
            }
        }
        
        public UNP IQ {
            get {
                return this.QT.q;
            }
        }
        
        /// <summary>
        /// RQ is flag bit 2 of q, which MWV and RWV set for system ids.
        /// </summary>
        public bool RQ {
            get {
                return ((this.IQ & ((UNP)(2))) == ((UNP)(2)));
            }
        }
        
        public bool JU {
            get {
                return ((this.IQ & ((UNP)(16))) == ((UNP)(16)));
            }
        }
        
        public bool IsBoot {
            get {
                return false;
            }
        }
        
        public bool AU {
            get {
                return ((this.IQ & ((UNP)(4))) == ((UNP)(4)));
            }
        }
        
        public bool TU {
            get {
                return ((this.IQ & ((UNP)(8))) == ((UNP)(8)));
            }
        }
        
        public ZALRELIN.Device.MediaType LW {
            get {
                return ((ZALRELIN.Device.MediaType)(8));
            }
        }
        
        public System.Collections.Generic.IDictionary<string, string> MQ {
            get {
                return this.QT.l;
            }
        }
        
        KNP ENP.QU {
            get {
                return null;
            }
        }
        
        /// <summary>
        /// Subscription swaps the delegate with Interlocked.CompareExchange and retries until no
        /// other thread changed the field between the read and the swap, so concurrent add and
        /// remove calls keep every handler.
        /// </summary>
        public event System.EventHandler AQ {
            add {
                System.EventHandler previous;
                System.EventHandler current = this.aqHandler;
                do {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange(ref this.aqHandler, QAV.I(System.Delegate.Combine(previous, value)), previous);
                }
                while ((previous != current));
            }
            remove {
                System.EventHandler previous;
                System.EventHandler current = this.aqHandler;
                do {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange(ref this.aqHandler, QAV.I(System.Delegate.Remove(previous, value)), previous);
                }
                while ((previous != current));
            }
        }
        
        /// <summary>
        /// Same lock-free compare-and-swap loop as AQ, applied to the TQ handler field.
        /// </summary>
        public event System.EventHandler TQ {
            add {
                System.EventHandler previous;
                System.EventHandler current = this.tqHandler;
                do {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange(ref this.tqHandler, QAV.I(System.Delegate.Combine(previous, value)), previous);
                }
                while ((previous != current));
            }
            remove {
                System.EventHandler previous;
                System.EventHandler current = this.tqHandler;
                do {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange(ref this.tqHandler, QAV.I(System.Delegate.Remove(previous, value)), previous);
                }
                while ((previous != current));
            }
        }
    }
}
