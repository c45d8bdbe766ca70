/*
 * Package side of a device: it keeps the device and an MJF package list bound to itself. It
 * reports a one-entry format list, no AXH value, WXH.apt2 and false for EC.
 */
namespace A {
    using ZALRELIN.Device;

    internal class LJF : FYH, DBI, VXH {
        internal static string[] I;

        private NYF device;
        private MJF packages;
        public LJF(NYF device) {
            this.device = device;
            packages = new MJF(this);
        }

        static LJF() {
            string[] names = XZF.I(1);
            names[0] = VZF.I(131);
            I = names;
        }

        public NYF PS { get { return device; } }
        public GYH MS { get { return packages; } }
        public bool EC { get { return false; } }

        public string[] GC { get { return I; } }
        public AXH HC { get { return null; } }
        public WXH IC { get { return WXH.apt2; } }
    }
}
