/*
 * Describes one file inside an app's folder and moves its data through a local copy. The
 * constructor derives the title, name fields, extension and media type from the device path. Every
 * stream, copy or artwork call opens a new BUB on the local path, which is derived on first use
 * from the owning app's local folder. The public properties read and write the IJF record in BT.
 */
namespace A {
    using System.IO;
    using ZALRELIN.Device;

    internal class JJF : GTB<JJF.IJF>, WVH, JXH, IXH, GXH, FXH, HXH, FWH, GHK, KXH {
        
        private FJF app;
        private string localPath;

        /// <summary>
        /// A non-empty localPath fixes the local file; the default empty string lets NHB derive it
        /// later.
        /// </summary>
        public JJF(FJF app, string path, string localPath = "") {
            this.app = app;
            this.localPath = localPath;
            LB = path;
            Title = RPK.Z(path);
            KB = RPK.I(path);
            string extension;
            // The same extension sets MB and drives PB and NB, so at construction these three
            // agree with the path passed in.
            string value = RPK.CB(path);
            MB = value;
            extension = value;
            PB = GQK.BB(extension);
            NB = HQK.Z(extension);
        }

        public string NHB {
            get {
                if (string.IsNullOrEmpty(localPath)) {
                    // Alternate separators are swapped for the platform's primary one so the
                    // combined path uses a single style, e.g. a/b becomes a\b on Windows.
                    localPath = ZOK.I(app.NHB, LB).Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                }
                return localPath;
            }
        }
        public Stream EB(ZIL mode, FileOptions options) {
            return new BUB(NHB).I(mode, options);
        }

        public AGK FB(YIL target, ZALRELIN.Device.SyncCompletedHandler completed, object state) {
            return new BUB(NHB).I(target, completed, state);
        }

        public AGK GB(UJL source, ZALRELIN.Device.SyncCompletedHandler completed, object state) {
            return new BUB(NHB).I(source, completed, state);
        }

        public AGK HB(YIL target, System.Drawing.Size size, ZALRELIN.Device.SyncCompletedHandler completed, object state) {
            return new BUB(NHB).I(target, size, completed, state);
        }

        /// <summary>
        /// Import and per-item sync throw NotSupportedException for single files.
        /// </summary>
        public AGK IB(UJL source, ZALRELIN.Device.SyncCompletedHandler completed, object state) {
            throw new System.NotSupportedException();
        }

        public AGK AB(ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object state) {
            throw new System.NotSupportedException();
        }

        UVH WVH.IGB { get { return app; } }
        public FJF IGB { get { return app; } }
        public QXH OB { get { return (QXH) 0; } }

        public long QB {
            get { return BT.m; }
            set { BT.m = value; }
        }

        public string KB {
            get { return BT.AB; }
            set { BT.AB = value; }
        }

        public string LB {
            get { return BT.Z; }
            set { BT.Z = value; }
        }

        public string MB {
            get { return BT.BB; }
            set { BT.BB = value; }
        }

        public PXH JB { get { return BT.i; } }

        public string NB {
            get { return BT.CB; }
            set { BT.CB = value; }
        }

        public ZALRELIN.Device.MediaType PB {
            get { return BT.l; }
            set { BT.l = value; }
        }

        public string Title {
            get { return BT.I; }
            set { BT.I = value; }
        }

        public System.DateTime RB {
            get { return BT.j; }
            set { BT.j = value; }
        }

        public System.DateTime SB {
            get { return BT.k; }
            set { BT.k = value; }
        }

        public class IJF:HTB {
            public string
                I,
                Z,
                AB,
                BB,
                CB;
            public System.DateTime
                j,
                k;
            public ZALRELIN.Device.MediaType
                l;
            public long
                m;
            public PXH
                i;
            /// <summary>
            /// Defaults for fields the constructor does not set: CB starts empty and i starts as
            /// PXH.BB.
            /// </summary>
            public IJF() {
                this.CB = string.Empty;
                this.i = PXH.BB;
            }
        }
    }
}
