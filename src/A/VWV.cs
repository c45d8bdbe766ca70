namespace A {
    using ZALRELIN.Device;
    
    
    internal class VWV : ZNP, XNP {
        
        /// <summary>
        /// Shared by all instances; it is set once by the static constructor and returned as is by
        /// JW.
        /// </summary>
        internal static string[] I;
        
        private OJV device;
        
        private OWV items;
        
        public VWV(OJV device) {
            this.device = device;
            this.items = new OWV(this);
        }

        static VWV()
        {
            I = new string[] { DAV.I(1) };
        }
        
        public OJV JU {
            get {
                return this.device;
            }
        }
        
        public YNP OA {
            get {
                return this.items;
            }
        }
        
        public bool RW {
            get {
                return false;
            }
        }
        
        public string[] JW {
            get {
                return I;
            }
        }
        
        public JXP AW {
            get {
                return null;
            }
        }
        
        public NNP TW {
            get {
                return ((NNP)(8));
            }
        }
    }
}
