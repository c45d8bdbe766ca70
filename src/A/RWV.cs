/*
 * Fills in details for apps already in the shared OWV list, using paged device responses. The task
 * reads pages until the client stops returning them, the CV check is false, or a page carries a
 * given status value. Each page's entries are matched to existing apps by id, and unmatched
 * entries are ignored. Static tables hold a set of system ids and fallback sizes, and abi decides
 * whether an id counts as system.
 */
namespace A {
    using System;
    using System.Collections.Generic;
    using ZALRELIN.Device;
    
    
    internal class RWV : YMN {
        
        private OWV items;
        
        /// <summary>
        /// Maps certain ids to a fallback size, used only for system apps whose reported size is
        /// zero or less.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, long> knownSizes;
        
        /// <summary>
        /// Ids that abi treats as system; some appear more than once, which does not change the
        /// result because the search stops at the first match.
        /// </summary>
        private static readonly string[] systemIds;
        
        public RWV(OWV items, ZALRELIN.Device.SyncCompletedHandler completed, object userState) : base(completed, userState) {
            this.items = items;
        }
        
        /// <summary>
        /// Runs once before the class is first used. Dictionary.Add throws on a repeated key, so
        /// every key added here must be distinct, while the systemIds array may repeat entries.
        /// </summary>
        static RWV() {
            System.Collections.Generic.Dictionary<string, long> sizes = new System.Collections.Generic.Dictionary<string, long>();
            sizes.Add(DAV.I(739), 1038090);
            sizes.Add(DAV.I(782), 5872025);
            sizes.Add(DAV.I(831), 11534336);
            sizes.Add(DAV.I(878), 253952);
            sizes.Add(DAV.I(933), 487424);
            sizes.Add(DAV.I(974), 753664);
            sizes.Add(DAV.I(1003), 188416);
            sizes.Add(DAV.I(1038), 2537553);
            sizes.Add(DAV.I(1079), 1457520);
            sizes.Add(DAV.I(1120), 2799697);
            sizes.Add(DAV.I(1153), 10380902);
            sizes.Add(DAV.I(1190), 2799697);
            sizes.Add(DAV.I(1227), 479232);
            sizes.Add(DAV.I(1266), 1237319);
            sizes.Add(DAV.I(1305), 503808);
            sizes.Add(DAV.I(1356), 249856);
            sizes.Add(DAV.I(1389), 25899827);
            sizes.Add(DAV.I(1424), 7769948);
            sizes.Add(DAV.I(1453), 1048576);
            sizes.Add(DAV.I(1486), 663552);
            sizes.Add(DAV.I(1519), 1048576);
            sizes.Add(DAV.I(1558), 7161774);
            sizes.Add(DAV.I(1601), 225280);
            sizes.Add(DAV.I(1638), 487424);
            sizes.Add(DAV.I(1681), 1572864);
            sizes.Add(DAV.I(1714), 49073356);
            sizes.Add(DAV.I(1747), 1142947);
            sizes.Add(DAV.I(1784), 9667870);
            sizes.Add(DAV.I(1827), 4771020);
            sizes.Add(DAV.I(1872), 2705326);
            sizes.Add(DAV.I(1915), 2485125);
            sizes.Add(DAV.I(1956), 638976);
            sizes.Add(DAV.I(1987), 503808);
            sizes.Add(DAV.I(2030), 28626124);
            sizes.Add(DAV.I(2073), 28626124);
            sizes.Add(DAV.I(2112), 28626124);
            sizes.Add(DAV.I(2141), 28626124);
            knownSizes = sizes;
            systemIds = new string[] {
                DAV.I(1638), DAV.I(2176), DAV.I(1827), DAV.I(1038), DAV.I(2237),
                DAV.I(1558), DAV.I(2266), DAV.I(1079), DAV.I(1003), DAV.I(2329),
                DAV.I(1266), DAV.I(2394), DAV.I(933), DAV.I(2447), DAV.I(1356),
                DAV.I(1915), DAV.I(2482), DAV.I(2519), DAV.I(2572), DAV.I(1747),
                DAV.I(2617), DAV.I(1784), DAV.I(2656), DAV.I(2739), DAV.I(878),
                DAV.I(2788), DAV.I(739), DAV.I(2869), DAV.I(1872), DAV.I(1227),
                DAV.I(1486), DAV.I(2916), DAV.I(2949), DAV.I(1519), DAV.I(2984),
                DAV.I(3031), DAV.I(1424), DAV.I(3112), DAV.I(1389), DAV.I(3161),
                DAV.I(3196), DAV.I(3251), DAV.I(1453), DAV.I(1305), DAV.I(3332),
                DAV.I(1956), DAV.I(3375), DAV.I(1601), DAV.I(1190), DAV.I(3410),
                DAV.I(3489), DAV.I(3530), DAV.I(3565), DAV.I(3614), DAV.I(3669),
                DAV.I(3768), DAV.I(3768), DAV.I(3489), DAV.I(3530), DAV.I(3823),
                DAV.I(3858), DAV.I(3885), DAV.I(3924), DAV.I(3985), DAV.I(4036),
                DAV.I(4095), DAV.I(1987), DAV.I(3614), DAV.I(4126), DAV.I(1714),
                DAV.I(1681), DAV.I(1153), DAV.I(4175), DAV.I(974), DAV.I(1120),
                DAV.I(4220), DAV.I(831), DAV.I(782), DAV.I(2141), DAV.I(1987),
                DAV.I(2030), DAV.I(2073), DAV.I(2112), DAV.I(4253), DAV.I(4328)
            };
        }
        
        /// <summary>
        /// Always returns true; stopping early through CV or the end status is not reported as
        /// failure.
        /// </summary>
        protected override bool I(object state) {
            FRX page = default(FRX);
            using (DQL client = new DQL(this.items.Category.JU.ZW)) {
                if (((VOL)(client)).DL()) {
                    if (client.QL()) {
                        while (((VOL)(client)).QL(ref page)) {
                            // CV is checked before each page is processed, so a false CV stops
                            // even the first page from being applied.
                            if (((base.CV == false) 
                                        || string.Equals(page.OL(DAV.I(559), string.Empty), DAV.I(572), System.StringComparison.OrdinalIgnoreCase))) {
                                break;
                            }
                            this.YV(page);
                        }
                    }
                }
            }
            return true;
        }
        
        /// <summary>
        /// The id index is rebuilt from the current list for every page, so apps added between
        /// pages are found. When two apps share an id, the later one in the list wins.
        /// </summary>
        private void YV(FRX response) {
            System.Collections.Generic.Dictionary<string, SWV> appsById = new System.Collections.Generic.Dictionary<string, SWV>();
            foreach (ENP item in ((System.Collections.Generic.IEnumerable<ENP>)(this.items))) {
                SWV app = WAV.I(item);
                if ((string.IsNullOrEmpty(app.BQ) == false)) {
                    appsById[app.BQ] = app;
                }
            }
            ERX list = response.WL(DAV.I(589), NAV.I);
            foreach (object entry in list) {
                FRX info = IAV.I(entry);
                if ((info != null)) {
                    string id = info.I(DAV.I(271));
                    if ((string.IsNullOrEmpty(id) == false)) {
                        SWV app = default(SWV);
                        // Only apps already in the list are updated; ids in the response with no
                        // matching app do not create entries.
                        if (appsById.TryGetValue(id, out app)) {
                            app.GG();
                            SWV.PWV data = app.QT;
                            // The id and name are filled in only when missing, while the fields
                            // below overwrite whatever the app held.
                            if (string.IsNullOrEmpty(data.g)) {
                                data.g = id;
                            }
                            if (string.IsNullOrEmpty(data.Z)) {
                                data.Z = info.I(DAV.I(308));
                            }
                            data.DL = info.I(DAV.I(612));
                            data.n = info.PL(DAV.I(621), 0L);
                            data.o = info.PL(DAV.I(654), 0L);
                            data.VL = info.I(DAV.I(347));
                            // As in MWV, the first version field is kept only when it contains the
                            // marker; otherwise the second field replaces it.
                            if ((string.IsNullOrEmpty(data.VL) 
                                        || (data.VL.Contains(DAV.I(685)) == false))) {
                                data.VL = info.I(DAV.I(400));
                            }
                            // System ids get flag 2 and, when the size is zero or less, a size
                            // from the fallback table. Other entries whose DL starts with the
                            // prefix get flag 2 when the id has a second prefix, and flag 0x80
                            // otherwise, which JWV uses to choose its removal path. Any remaining
                            // entry gets no flag here.
                            if (RWV.abi(id)) {
                                data.q = (data.q | ((UNP)(2)));
                                if ((data.o <= 0)) {
                                    data.o = YV(id);
                                }
                            }
                            else if (data.DL.StartsWith(DAV.I(688))) {
                                if (id.StartsWith(DAV.I(715), System.StringComparison.OrdinalIgnoreCase)) {
                                    data.q = (data.q | ((UNP)(2)));
                                }
                                else {
                                    data.q = (data.q | ((UNP)(0x80)));
                                }
                            }
                            app.YG();
                            app.DH();
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns the table's size for id, or 2485125 when the id is not in the table.
        /// </summary>
        private static long YV(string id) {
            long size = 0;
            if (!knownSizes.TryGetValue(id, out size)) {
                size = 2485125;
            }
            return size;
        }
        
        /// <summary>
        /// Returns true for a non-empty id whose lowercased form contains the marker, for any
        /// non-empty id shorter than four characters, and for a case-insensitive exact match in
        /// systemIds. A null or empty id gives false. Example: a three-character id returns true
        /// without the table being searched.
        /// </summary>
        public static bool abi(string id) {
            bool isSystem = false;
            if ((string.IsNullOrEmpty(id) == false)) {
                if ((id.ToLower().Contains(DAV.I(736)) 
                            || (id.Length < 4))) {
                    return true;
                }
                string[] ids = systemIds;
                for (int i = 0; (i < ids.Length); i = (i + 1)) {
                    string systemId = ids[i];
                    if (string.Equals(id, systemId, System.StringComparison.OrdinalIgnoreCase)) {
                        isSystem = true;
                        break;
                    }
                }
            }
            return isSystem;
        }
    }
}
