/*
 * Refreshes an item list in two stages: it clears the list, runs an MWV task and, only if that
 * succeeds, an RWV task. Each stage is weighted 0.45 of the task's progress, and the result is
 * that of the last stage run.
 */
namespace A {
    using ZALRELIN.Device;
    
    
    internal class IWV : YMN {
        
        private OWV items;
        
        public IWV(OWV items, ZALRELIN.Device.SyncCompletedHandler completed, object userState) : base(completed, userState) {
            this.items = items;
        }
        
        protected override bool I(object state) {
            this.items.ListClear();
            base.IW(10);
            // A failed first stage returns false at once, so RWV never runs on a list that was not
            // filled.
            bool PL = base.NB(((XJN)(new MWV(this.items, null, OAV.I))), 0.45);
            if (PL) {
                PL = base.NB(((XJN)(new RWV(this.items, null, OAV.I))), 0.45);
                return PL;
            }
            return PL;
        }
    }
}
