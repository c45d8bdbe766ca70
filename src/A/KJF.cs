/*
 * Refresh task for the app list. It builds a PJF scanner over the device connection and runs it as
 * a child step with full weight. On success it hands the connection and scanner to VF.
 */
namespace A {
    using ZALRELIN.Device;

    internal partial class KJF : ITK {
        private static readonly string n = VZF.I(110);
        
        private static readonly string Z = VZF.I(4);

        private DJF owner;
        public KJF(DJF owner, SyncCompletedHandler completed, object state) 
                : base(completed, state) {
            this.owner = owner;
        }

        protected override bool I(object state) {
            bool result = false;
            NYF device = owner.PS;
            XYE connection = device.VC;
            RNF scanner = DAG.I;
            // GB and HB bracket scanner setup on TC; HB sits in finally so it runs even if setup
            // throws.
            device.TC.GB();
            try {
                scanner = new PJF(connection);
                scanner = device.TC.anc(scanner);
            } finally {
                device.TC.HB();
                result = base.VE((AGK)scanner, 1d);
                if (result) {
                    result = VF(connection, scanner);
                }
            }
            return result;

        }

        /// <summary>
        /// Returns the rest of name after prefix n, or empty when the prefix is absent.
        /// </summary>
        private string VF(string name) {
            string result = string.Empty;
            if (name.StartsWith(n)) {
                result = name.Substring(n.Length);
            }
            return result;
        }

    }
}
