/*
 * Gives one device's app list to the sync layer: it keeps the device, builds a GJF list bound to
 * itself, and hands out sync tasks. XQ runs the list's refresh as a child step of a parent task
 * with full weight. HCB starts a CPF task for every kind except QBI.备份, which gets null.
 */
namespace A {
    using ZALRELIN.Device;

    internal class DJF : XRB, SVH, PBI, DBI, VGK, VXH {
        private static readonly string[] formats;
        private NYF device;
        private GJF apps;
        public DJF(NYF device) {
            this.device = device;
            apps = new GJF(this);
        }

        static DJF() {
            string[] names = XZF.I(1);
            names[0] = VZF.I(1);
            formats = names;
        }

        protected override bool XQ(ITK parent, object state) {
            ITK refresh = apps.NHB(null, WZF.I);
            return parent.UE((AGK)refresh, 1d);
        }

        public NYF PS { get { return device; } }
        TVH SVH.GGB { get { return apps; } }
        public GJF GGB { get { return apps; } }

        public AGK HCB(QBI kind, SyncCompletedHandler completed, object state) {
            switch(kind) {
            case QBI.备份:
                return null;
            }
            CPF task = new CPF(device, completed, state);
            bool started = task.IB();
            // The task is returned whether or not IB reports that it started.
            return task;
        }

        public string[] GC { get { return formats; } }
        public AXH HC { get { return null; } }
        public WXH IC { get { return WXH.ios5; } }
    }
}
