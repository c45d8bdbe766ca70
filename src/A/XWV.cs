/*
 * Copies an app's archive to a target as a task. An MLL task first prepares the archive on the
 * device for half the progress, then the device's JW object copies it to the target for the other
 * half. When the archive path is not found there, an XOB error with that path and its code is
 * recorded on the task, and the task returns false.
 */
namespace A {
    using ZALRELIN.Device;
    
    
    internal class XWV : YMN {
        
        private SWV app;
        
        private GDN target;
        
        public XWV(SWV app, GDN target, ZALRELIN.Device.SyncCompletedHandler completed, object userState) : 
                base(completed, userState) {
            this.app = app;
            this.target = target;
        }
        
        protected override bool I(object state) {
            bool result = false;
            JVL connection = this.app.Category.JU.ZW;
            MLL archiveTask = new MLL(connection, this.app.BQ, null, OAV.I);
            if (base.NB(((XJN)(archiveTask)), 0.5)) {
                string archivePath = archiveTask.YV;
                // The copy runs only when JW reports the archive path through XL; otherwise the
                // error is recorded instead.
                if (this.app.Category.JU.JW.XL(archivePath)) {
                    result = base.NB(this.app.Category.JU.JW.Z(archivePath, this.target, null, OAV.I), 0.5);
                    return result;
                }
                XOB error = new XOB(archivePath);
                base.YV = error;
                base.TW = ((int)(((SOB)(error)).I));
            }
            return result;
        }
    }
}
