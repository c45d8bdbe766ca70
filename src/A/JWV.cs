/*
 * Removes one app from the device as a task. Apps whose flag set includes 0x80 go through a
 * connection client asked with the app's TL value; other apps go through a TLL task keyed by the
 * app's BQ id. On completion it raises the item-completed handler with the same result before the
 * base completion handling runs.
 */
namespace A {
    using ZALRELIN.Device;
    
    
    internal class JWV : YMN {
        
        private SWV app;
        
        private ZALRELIN.Device.SyncItemCompletedHandler itemCompleted;
        
        public JWV(SWV app, ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, ZALRELIN.Device.SyncCompletedHandler completed, object userState) : 
                base(completed, userState) {
            this.app = app;
            this.itemCompleted = itemCompleted;
        }
        
        protected override bool I(object state) {
            // Flag 0x80 is set by RWV for entries whose DL starts with a given prefix and whose id
            // lacks a second prefix.
            if (((this.app.IQ & ((UNP)(0x80))) == ((UNP)(0x80)))) {
                return this.YV();
            }
            return base.NB(((YMN)(new TLL(this.app.Category.JU.ZW, this.app.BQ, null, OAV.I))));
        }
        
        private bool YV() {
            using (RVL client = new RVL(this.app.Category.JU.ZW, DAV.I(4526))) {
                // Both calls must succeed; otherwise false is returned without running the
                // follow-up task, and the using block still disposes the client.
                if ((((VOL)(client)).DL() 
                            && client.BL(this.app.TL))) {
                    return base.NB(this.app.Category.JU.VW.QW(((LDB)(1)), null, OAV.I));
                }
                return false;
            }
        }
        
        /// <summary>
        /// The item-level event gets the same result, wrapped with SRN value 2, before it is passed
        /// on to the base handling.
        /// </summary>
        protected override void IL(ZALRELIN.Device.SyncCompletedEventArgs e) {
            this.ZV(new ZALRELIN.Device.SyncItemCompletedEventArgs(e, ((SRN)(2))));
            base.IL(e);
        }
        
        protected void ZV(ZALRELIN.Device.SyncItemCompletedEventArgs e) {
            ZALRELIN.Device.SyncItemCompletedHandler handler = this.itemCompleted;
            if ((handler != null)) {
                handler(this, e);
            }
        }
    }
}
