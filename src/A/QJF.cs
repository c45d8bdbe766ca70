/*
 * Copy task for a package. An FZE fetch fills the first half of progress and yields a path, which
 * is copied to target through the device's RC for the second half. If RC does not report the path,
 * the task records an LUD error and its code and returns false.
 */
namespace A {
    using ZALRELIN.Device;

    internal class QJF : ITK {
        private OJF package;
        private YIL target;
        public QJF(OJF package, YIL target, SyncCompletedHandler completed, object state)
                : base(completed, state) {
            this.package = package;
            this.target = target;
        }

        protected override bool I(object state) {
            bool result = false;
            XYE connection = package.IGB.PS.VC;
            FZE fetch = new FZE(connection, package.WC, (SyncCompletedHandler)null, WZF.I);
            if (base.UE((AGK)fetch, 0.5) == true) {
                string path = fetch.VF;
                if (package.IGB.PS.RC.FJ(path)) {
                    AGK copy = package.IGB.PS.RC.IF(path, target, null, WZF.I);
                    result = base.UE(copy, 0.5);
                } else {
                    LUD error = new LUD(path);
                    base.VF = error;
                    base.RC = (int)((KUD)error).I;
                }
            }
            return result;
        }
    }
}
