/*
 * Sends one request on the sync session and rebuilds owner.BO from the reply. base.I runs only
 * when that request succeeded.
 */
using System.Collections.Generic;

using Helper.Extensions;
using ZALRELIN;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.IOS.SyncingFile;

namespace A {
    internal class ZOV : BOL {
        private KQV owner;

        public ZOV(KQV I, ZALRELIN.Device.SyncCompletedHandler Z, object DL) : base(I.JU.ZW, Z, DL) {
            owner = I;
        }

        protected override bool I(object I) {
            bool result = false;
            DOL session = YV;
            using (LOL lol = session.QL) {
                BOL.QOL request = new BOL.QOL(session, lol.WL, OnPlaylistsReceived, OAV.I);
                result = NB(request);
            }
            return result && base.I(I);
        }

        private void OnPlaylistsReceived(object sender, ZALRELIN.Device.SyncCompletedEventArgs e) {
            // BO is cleared before the result is checked, so a failed reply leaves it empty.
            // Element 2 of the reply holds the records, and only records of kind DL become EBV
            // entries.
            owner.BO.ListClear();
            CRX crx = OTV.I(e.SyncResult);
            if (e.Result == PRN.Success && crx != null) {
                FRX frx = IAV.I(crx.I[2]);
                foreach (KeyValuePair<string, object> keyValuePair in frx) {
                    MVV mvv = AVV.abt(keyValuePair);
                    if (mvv != null && mvv.WL == AVV.JVV.DL) {
                        HVV hvv = JZV.I(mvv);
                        EBV ebv = new EBV(owner, hvv);
                        owner.BO.ListAdd(ebv);
                        ebv.DH();
                    }
                }
            }
        }
    }
}
