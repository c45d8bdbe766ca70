/*
 * Reads the device's app list page by page and adds an SWV entry for each usable item to the
 * shared OWV list. The client is opened and asked for pages, and each page's entries are walked in
 * order. An entry holding a nested list is walked recursively instead of being added. For each
 * added app the same client is then asked for its icon bytes.
 */
namespace A {
    using System;
    using ZALRELIN.Device;
    
    
    internal class MWV : YMN {
        
        private OWV items;
        
        public MWV(OWV items, ZALRELIN.Device.SyncCompletedHandler completed, object userState) : base(completed, userState) {
            this.items = items;
        }
        
        /// <summary>
        /// Always returns true, so a failed connection or page request leaves the list unchanged
        /// without failing the task; the finally block disposes the client either way.
        /// </summary>
        protected override bool I(object state) {
            RQL client = new RQL(this.items.Category.JU.ZW);
            ERX pages = default(ERX);
            try{
                if ((((VOL)(client)).DL() && ((VOL)(client)).QL(ref pages))) {
                    this.YV(client, pages);
                }
            }
            finally {
                if ((client != null)) {
                    ((System.IDisposable)(client)).Dispose();
                }
            }
            return true;
        }
        
        private void YV(RQL client, ERX pages) {
            foreach (object page in pages) {
                ERX pageItems = AAV.I(page);
                if ((pageItems != null)) {
                    foreach (object entry in pageItems) {
                        FRX item = IAV.I(entry);
                        if ((item != null)) {
                            this.YV(client, item);
                        }
                    }
                }
            }
        }
        
        private void YV(RQL client, FRX item) {
            // An entry with a nested child list is treated as a group: only its children are
            // added, never the group itself.
            ERX children = item.WL(DAV.I(4357), NAV.I);
            if ((children != null)) {
                this.YV(client, children);
                return;
            }
            string id = item.OL(DAV.I(4376), string.Empty);
            // The first id field is kept only when it contains the marker substring; otherwise a
            // second field is tried, and an item with no id at all is skipped.
            if ((string.IsNullOrEmpty(id) 
                        || (id.Contains(DAV.I(685)) == false))) {
                id = item.OL(DAV.I(4409), string.Empty);
            }
            if (string.IsNullOrEmpty(id)) {
                return;
            }
            // Items with any non-empty value in this field are skipped entirely.
            if ((string.IsNullOrEmpty(item.OL(DAV.I(4444), string.Empty)) == false)) {
                return;
            }
            SWV app = new SWV(this.items.Category);
            SWV.PWV data = app.QT;
            data.g = id;
            data.VL = item.OL(DAV.I(244), string.Empty);
            data.Z = item.OL(DAV.I(4465), string.Empty);
            data.s = item.XL(DAV.I(4488), System.DateTime.MinValue);
            // Ids that RWV.abi classifies as system get flag 2; all others get flag 0x40.
            if (RWV.abi(data.g)) {
                data.q = (data.q | ((UNP)(2)));
            }
            else {
                data.q = (data.q | ((UNP)(0x40)));
            }
            // The icon is fetched after the id is set, because the request is keyed by that id.
            data.h = this.YV(client, data.g);
            this.items.ListAdd(app);
            app.DH();
        }
        
        /// <summary>
        /// Keeps the initial MAV.I value when the client check, the request, or the reply fails, or
        /// when the reply is null.
        /// </summary>
        private byte[] YV(RQL client, string id) {
            byte[] icon = MAV.I;
            FRX response = default(FRX);
            if (((((VOL)(client)).BL 
                        && client.QL(id)) 
                        && (((VOL)(client)).QL(ref response) 
                        && (response != null)))) {
                icon = response.NL(DAV.I(4511), JAV.I(0));
            }
            return icon;
        }
    }
}
