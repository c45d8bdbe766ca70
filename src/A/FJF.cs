/*
 * Represents one app on the device and its files. The id, name and path live in the BT record, and
 * a derived device path joins the static root with the app path. Artwork and import calls go to
 * the package in the device's package list whose id equals this app's id, and NHB resolves the
 * app's local folder once and caches it.
 */
namespace A {
    using System.Drawing;
    using ZALRELIN.Device;

    internal class FJF : GTB<FJF.EJF>, UVH, FWH, KXH {
        
        private static readonly string RootPath = VZF.I(4);
        private static readonly string MountPath = VZF.I(85);
        private DJF owner;
        private HJF files;
        private string localPath;

        public FJF(DJF owner, string id, string name, string path) {
            this.owner = owner;
            files = new HJF(this);
            BT.I = id;
            BT.Z = name;
            BT.AB = path;
            BT.BB = RPK.AB(FJF.RootPath, path);
        }

        public AGK HB(YIL target, Size size, SyncCompletedHandler completed, object state) {
            // Without a package of the same id the call returns null instead of a task; the import
            // method IB below does the same.
            HYH package = owner.PS.IB.MS.OD(AR);
            if ((object)package != null) {
                return ((KXH) package).HB(target, size, completed, state);
            }
            return null;
        }

        public AGK IB(UJL source, SyncCompletedHandler completed, object state) {
            HYH package = owner.PS.IB.MS.OD(AR);
            if ((object)package != null) {
                return ((KXH) package).IB(source, completed, state);
            }
            return null;
        }

        public DJF IGB { get { return owner; } }
        public string AR { get { return BT.I; } }
        public string BR { get { return BT.Z; } }
        public string CR { get { return BT.AB; } }
        public string DR { get { return BT.BB; } }
        VVH UVH.HGB { get { return files; } }
        public HJF HGB { get { return files; } }
        internal DNF ZQ { get { return owner.PS.RC; } }

        internal string NHB {
            get {
                // Rebuilt only while the cached value is null or empty, so the first non-empty
                // result sticks.
                if (string.IsNullOrEmpty(localPath)) {
                    localPath = ZOK.Z(HVF.I, owner.PS.SC.NHB, MountPath, CR);
                }
                return localPath;
            }
        }

        public class EJF:HTB {
            public string
                I,
                Z,
                AB,
                BB;
            public EJF() {
            }
        }
    }
}
