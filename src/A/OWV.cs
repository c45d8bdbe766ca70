/*
 * Holds the SWV apps of one VWV category and exposes them through several list interfaces. A
 * refresh starts an IWV task that clears and refills this list. Lookups by id scan the list
 * case-insensitively. Some interface members do no work and return null or false.
 */
namespace A {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using ZALRELIN.Device;
    
    
    internal class OWV : DataItemList<SWV, ENP>, YNP, System.Collections.ICollection, System.Collections.IEnumerable, DRN, CIN, HIN, FIN {
        
        private VWV category;
        
        private EIN syncState;
        
        internal OWV(VWV category) {
            this.category = category;
        }
        
        /// <summary>
        /// The filter is ignored, so this behaves the same as the unfiltered refresh below.
        /// </summary>
        public XJN I(GNP filter, ZALRELIN.Device.SyncCompletedHandler completed, object userState) {
            return this.I(completed, userState);
        }
        
        public XJN I(ZALRELIN.Device.SyncCompletedHandler completed, object userState) {
            // The task gets this list, so both of its stages write into this instance.
            IWV task = new IWV(this, completed, userState);
            task.PL();
            return task;
        }
        
        public XJN LL(ZALRELIN.Device.SyncCompletedHandler completed, ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object userState) {
            return null;
        }
        
        /// <summary>
        /// Puts the sync state back to its zero value and empties the list together, so a later
        /// refresh starts from nothing.
        /// </summary>
        internal void Reset() {
            this.syncState = ((EIN)(0));
            this.ListClear();
        }
        
        /// <summary>
        /// Creates an app from a file path, which fills its name, extension and display fields
        /// through PWV.BL, and adds it to this list.
        /// </summary>
        public ENP Z(string path) {
            SWV app = new SWV(this.category, path);
            this.Add(app);
            return app;
        }
        
        public XJN LL(ZALRELIN.Device.SyncCompletedHandler completed, object userState) {
            return null;
        }
        
        public bool ZW(KDN package) {
            return false;
        }

        ENP YNP.UQ(string id)
        {
            return this.UQ(id);
        }

        /// <summary>
        /// Compares the id with each app's BQ, ignoring case, and returns the first match or null.
        /// String.Compare treats two nulls as equal, so a null id matches an app whose id is also
        /// null.
        /// </summary>
        public SWV UQ(string id)
        {
            foreach (ENP item in ((System.Collections.Generic.IEnumerable<ENP>)this))
            {
                SWV app = WAV.I(item);
                if (System.String.Compare(app.BQ, id, true) == 0)
                {
                    return app;
                }
            }
            return null;
        }
        
        public VWV Category {
            get {
                return this.category;
            }
        }
        
        /// <summary>
        /// Only code in this assembly can change the sync state; outside callers can read it.
        /// </summary>
        public EIN SyncState {
            get {
                return this.syncState;
            }
            internal set {
                this.syncState = value;
            }
        }
        
        public UIN WL {
            get {
                return ((UIN)(3));
            }
        }
        
        public KIN DL {
            get {
                return ((KIN)(3));
            }
        }
        
        void YNP.Clear() {
            this.Clear();
        }
        
        bool YNP.UI(ENP item) {
            return this.Remove(item);
        }
        
        void YNP.RemoveAt(int index) {
            this.RemoveAt(index);
        }
        
        ENP YNP.get_DR(int index) {
            return this[index];
        }
        
        int HIN.SyncVersion {
            get {
                return this.AU;
            }
        }
    }
}
