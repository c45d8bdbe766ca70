/*
 * Holds the device's app list and drives its refresh. New apps are created bound to the owning DJF
 * and appended, and lookup by id scans in order, returning the first match or null. A refresh task
 * is a KJF whose completion first records success or failure in syncState and then calls the
 * caller's handler. The explicit collection members only forward to the base list.
 */
namespace A {
    using System.Collections.Generic;
    using ZALRELIN.Device;

    internal class GJF : DataItemList<FJF, UVH>, TVH, System.Collections.ICollection, System.Collections.IEnumerable, HWH, EHK, CHK, VGK, BHK, System.Collections.Generic.IEnumerable<UVH> {
        private DJF owner;
        private ZGK syncState;
        public GJF(DJF owner) {
            this.owner = owner;
        }

        public UVH I(string id, string name, string path) {
            FJF app = new FJF(owner, id, name, path);
            Add(app);
            return app;
        }

        public UVH OD(string id) {
            foreach (UVH app in (IEnumerable<UVH>)this) {
                if (ZZF.I(app.AR, id)) {
                    return app;
                }
            }
            return null;
        }

        public AGK AB(ZALRELIN.Device.SyncCompletedHandler completed, object state) {
            throw new System.NotSupportedException();
        }

        public AGK AB(ZALRELIN.Device.SyncCompletedHandler completed, ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object state) {
            throw new System.NotSupportedException();
        }

        public AGK Z(ZALRELIN.Device.SyncCompletedHandler completed, object state) {
            // NHB only builds the task; IB starts it, and the task is returned whatever IB
            // reports.
            ITK refresh = NHB(completed, state);
            bool started = refresh.IB();
            return refresh;
        }

        public ITK NHB(ZALRELIN.Device.SyncCompletedHandler completed, object state) {
            // Delegate.Combine calls handlers in the order combined, so syncState is already
            // updated when the caller's handler runs; a null completed leaves just the internal
            // handler.
            ZALRELIN.Device.SyncCompletedHandler handler = YZF.I(System.Delegate.Combine(new ZALRELIN.Device.SyncCompletedHandler(this.OnRefreshCompleted), completed));
            return new KJF(owner, handler, state);
        }

        private void OnRefreshCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e) {
            // Every non-success completion maps to ZGK.JB.
            if (((ZALRELIN.Device.AsyncTaskCompletedEventArgs)e).IsSuccessCompleted) {
                syncState = ZGK.IB;
            } else {
                syncState = ZGK.JB;
            }
        }

        public DHK BB { get { return (DHK) 0; } }
        public ZGK SyncState { get { return syncState; } }
        public AHK CB { get { return AHK.QB; } }
        bool TVH.QN(UVH app) { return base.Contains(app); }

        void TVH.Clear() {
            base.Clear();
        }

        bool TVH.RN(UVH app) {
            return base.Remove(app);
        }

        void TVH.RemoveAt(int index) {
            base.RemoveAt(index);
        }

        UVH TVH.this[int index] { get { return base[index]; } }
        int VGK.SyncVersion { get { return base.SyncVersion; }}
    }
}
