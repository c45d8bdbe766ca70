/*
 * Wraps one media item as a request and records in EV whether it was matched, either against a
 * playlist or against a library lookup result.
 */
using System;
using System.Collections.Generic;

using ZALRELIN;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS.iTunesDb;

namespace A {
    internal class ROV : KKQ {
        public ROV(CIV I, ZALRELIN.Device.SyncItemCompletedHandler Z, object DL) : base(null, null, null, DL, Z, SRN.ERROR, I) {
        }

        public bool YV(EQS playlist) {
            bool flag = false;
            try {
                CIV item = MediaItem;
                VBS entry = GQS.I(playlist.I, item.DW);
                if (entry == null) {
                    entry = playlist.I.BL(0, item.DW);
                }
                if (entry != null) {
                    EQS found = new EQS(entry);
                    if (found.I == item.WW) {
                        entry.LL(0);
                        flag = true;
                    }
                }
            }
            catch (Exception e) {
                JKN.Z(DAV.I(18030), e);
            }
            EV = flag;
            return flag;
        }

        public bool YV(MQS library, Dictionary<string, string> matches) {
            bool flag = false;
            try {
                flag = IQS.I(library, MediaItem.AL, matches);
                if (MediaItem.GF) {
                    flag &= IQS.I(library, MediaItem.ZU, matches);
                }
                // EV is updated only when no exception occurs. With GF set, both AL and ZU must
                // match.
                EV = flag;
            } catch (Exception e) {
                JKN.Z(DAV.I(18085), e);
            }
            return flag;
        }

        public CIV MediaItem => QZV.I(base.YV);
    }
}
