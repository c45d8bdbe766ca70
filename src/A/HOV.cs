using System;
using System.Collections.Generic;

using Helper.Extensions;
using ZALRELIN;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.IOS.SyncingFile;
using ZALRELIN.Device.IOS.SyncingFile.Plists;

namespace A {
    internal class HOV : BOL {
        private KQV owner;
        /// <summary>
        /// Maps each item id to the YBV created for it during this run. Dictionary.Add throws if
        /// the same id arrives twice.
        /// </summary>
        private Dictionary<string, YBV> itemsById;
        /// <summary>
        /// Set by the callback after a failed reply or one with no record payload; it ends the
        /// request loop.
        /// </summary>
        private bool finished;

        public HOV(KQV I, ZALRELIN.Device.SyncCompletedHandler Z, object DL) : base(I.JU.ZW, Z, DL) {
            FB = DAV.I(18991);
            owner = I;
            itemsById = new Dictionary<string, YBV>();
            // Both statuses start as NoWorkRequired before any data has arrived.
            I.EJ.cv = EIN.NoWorkRequired;
            I.cp = EIN.NoWorkRequired;
        }

        protected override bool I(object I) {
            YV = 9;
            bool result = true;
            DOL session = YV;
            if (session != null) {
                using (LOL lol = session.QL) {
                    finished = false;
                    owner.BO.ListClear();
                    owner.EJ.ListClear();
                    BOL.QOL request = new BOL.QOL(session, lol.WL, OnSyncDataReceived, OAV.I);
                    // Results are combined with &=, so one failed request makes the run fail while
                    // later requests still go out. base.I runs only when every request succeeded,
                    // because && short-circuits.
                    result &= NB(request);
                    while (!ZL && !finished) {
                        BOL.QOL next = new BOL.QOL(session, lol.QL, OnSyncDataReceived, OAV.I);
                        result &= NB(next);
                        CV();
                    }
                }
            }
            return result && base.I(I);
        }

        private void OnSyncDataReceived(object sender, ZALRELIN.Device.SyncCompletedEventArgs e) {
            if (e.Result == PRN.Success) {
                CRX message = OTV.I(e.SyncResult);
                // A missing message, a kind other than SyncDataArray, or fewer than three elements
                // ends the loop. Element 2 carries the records.
                if (message == null || message.I != URX.SyncDataArray || message.I.Count <= 2) {
                    finished = true;
                    return;
                }
                FRX records = IAV.I(message.I[2]);
                // A null record set ends only this batch; the loop keeps requesting.
                if (records == null) {
                    return;
                }
                // The first pass handles items before any list, so every item in this batch is
                // registered before a list refers to it. A part is attached only when its item was
                // registered earlier, either in an earlier batch or earlier in this enumeration;
                // otherwise the part is dropped.
                foreach (KeyValuePair<string, object> record in records) {
                    MVV entry = AVV.abt(record);
                    if (entry.WL == AVV.JVV.Z) {
                        WOV data = AVV.I<WOV>(record);
                        YBV item = new YBV(owner, data);
                        owner.EJ.ListAdd(item);
                        item.DH();
                        itemsById.Add(item.JU, item);
                        continue;
                    }
                    WOV.GVV part = AVV.abt(record) as WOV.GVV;
                    if (part != null) {
                        YBV item;
                        if (itemsById.TryGetValue(part.I, out item)) {
                            AddPart(item, part);
                        }
                    }
                }
                // In the second pass, each DL record becomes an EBV. Each id it lists that matches
                // a known item gets a VBV entry holding the list's NL, and ids with no known item
                // are ignored.
                foreach (KeyValuePair<string, object> record in records) {
                    MVV entry = AVV.abt(record);
                    if (entry.WL == AVV.JVV.DL) {
                        EBV ebv = new EBV(owner, AVV.I<HVV>(record));
                        owner.BO.ListAdd(ebv);
                        ebv.DH();
                        foreach (string id in ebv.JU) {
                            YBV item;
                            if (itemsById.TryGetValue(id, out item)) {
                                YBV.VBV itemToAdd = new YBV.VBV {
                                    EO = ebv.NL,
                                    I = item
                                };
                                item.BO.ListAdd(itemToAdd);
                                itemToAdd.DH();
                            }
                        }
                    }
                }
            } else {
                finished = true;
            }
        }

        /// <summary>
        /// Routes one part to one of six lists on the item according to its kind; PL and unknown
        /// kinds are ignored. Each cast throws InvalidCastException if the part object is not the
        /// type its kind implies.
        /// </summary>
        private void AddPart(YBV I, WOV.GVV Z) {
            switch (Z.WL) {
            case AVV.JVV.LL: {
                YBV.QBV itemToAdd = new YBV.QBV((WOV.FVV)Z);
                I.OO.ListAdd(itemToAdd);
                itemToAdd.DH();
                return;
            }
            case AVV.JVV.WL: {
                YBV.QBV itemToAdd2 = new YBV.QBV((WOV.FVV)Z);
                I.VO.ListAdd(itemToAdd2);
                itemToAdd2.DH();
                return;
            }
            case AVV.JVV.QL: {
                YBV.PBV itemToAdd3 = new YBV.PBV((WOV.DOV)Z);
                I.SO.ListAdd(itemToAdd3);
                itemToAdd3.DH();
                return;
            }
            case AVV.JVV.VL: {
                YBV.OBV itemToAdd4 = new YBV.OBV((WOV.CVV)Z);
                I.PO.ListAdd(itemToAdd4);
                itemToAdd4.DH();
                return;
            }
            case AVV.JVV.BL: {
                YBV.XBV itemToAdd5 = new YBV.XBV((WOV.UVV)Z);
                I.MO.ListAdd(itemToAdd5);
                itemToAdd5.DH();
                return;
            }
            case AVV.JVV.OL: {
                YBV.QBV itemToAdd6 = new YBV.QBV((WOV.FVV)Z);
                I.NO.ListAdd(itemToAdd6);
                itemToAdd6.DH();
                return;
            }
            case AVV.JVV.PL:
                return;
            default:
                return;
            }
        }
    }
}
