using System.Collections.Generic;

using ZALRELIN;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device.IOS.iTunesDb;

namespace A {
    internal class AOV : YMN {
        private ZIV owner;
        private LRV database;

        public AOV(ZIV I, LRV Z) {
            owner = I;
            database = Z;
        }
        protected override bool I(object I) {
            YV = 3;
            OJV device = owner.JU;
            GIV groups = owner.HZ;
            JKN.I(device.AW.DisplayName + DAV.I(18607), MKN.INFO);
            // The snapshot is keyed by group JU, then by item JU. Dictionary.Add throws if a group
            // key or an item key repeats. Groups with no qualifying item are left out entirely.
            Dictionary<string, Dictionary<string, CIV>> dictionary = new Dictionary<string, Dictionary<string, CIV>>();
            foreach (RAP entry in groups) {
                EIV group = IZV.I(entry);
                Dictionary<string, CIV> dictionary2 = new Dictionary<string, CIV>();
                for (int i = group.IG.Count - 1; i >= 0; i--) {
                    CIV item = QZV.I(group.IG[i]);
                    // Each flag is tested as a whole bit mask, so an item qualifies when either
                    // flag is set, alone or together with other flags.
                    if ((item.GL & MediaType.AppleTV) == MediaType.AppleTV || (item.GL & MediaType.Iphone) == MediaType.Iphone) {
                        dictionary2.Add(item.JU, item);
                    }
                }
                if (dictionary2.Count > 0) {
                    dictionary.Add(group.JU, dictionary2);
                }
            }
            // The groups are emptied before the reload, so the kept items survive only through
            // this snapshot.
            groups.ListClear();
            CV();
            owner.adn();
            try {
                object obj = device.ZW.I(ZALRELIN.Device.IOS.Protocols.AMDeviceResKey.AFC);
                lock (obj) {
                    LoadGroups(groups, database, dictionary);
                    CV();
                    bool loaded = NB(owner.JU.I(false));
                    CV();
                }
                owner.SyncState = EIN.IdleNoWork;
                groups.JU();
                return true;
            } finally {
                owner.ado();
                if (JKN.I(MKN.ERROR)) {
                    JKN.I(string.Format(DAV.I(18654), device.AW.DisplayName, owner.QR), MKN.ERROR);
                }
                JKN.I(device.AW.DisplayName + DAV.I(18717), MKN.INFO);
            }
        }

        /// <summary>
        /// Does nothing when source.I is false. keptItems is read here through groupInfo.rk. In the
        /// final pass it is matched against groups keyed by their NL, so reattachment depends on
        /// those keys agreeing with the old group JU.
        /// </summary>
        private void LoadGroups(GIV groups, LRV source, Dictionary<string, Dictionary<string, CIV>> keptItems) {
            if (source.I) {
                IList<EIV.YIV> list = source.DL();
                Dictionary<string, EIV> dictionary = new Dictionary<string, EIV>();
                foreach (EIV.YIV groupInfo in list) {
                    if (groupInfo.rm == MEDIA_GROUP_TYPE.DEFAULT) {
                        owner.JU(groupInfo.I);
                        Dictionary<string, CIV> dictionary2;
                        keptItems.TryGetValue(groupInfo.rk, out dictionary2);
                        EIV group = new EIV(owner, groupInfo);
                        groups.ListAdd(group);
                        dictionary.Add(group.NL, group);
                        foreach (CIV.FIV itemInfo in source.WL(group)) {
                            CIV existing = NZV.I;
                            // A kept item with the Iphone flag wins: its database copy is skipped,
                            // and the kept one is added back in the final loop. A kept item
                            // without that flag is removed from keptItems, so the database copy
                            // replaces it. Example: kept x (Iphone) and y (AppleTV only) sit in
                            // one group and the database lists both; x is skipped here and
                            // re-added at the end, while y is removed here and loaded anew.
                            if (dictionary2 != null && dictionary2.TryGetValue(itemInfo.rq, out existing) && (existing.GL & MediaType.Iphone) == MediaType.Iphone) {
                                continue;
                            }
                            if (existing != null) {
                                bool flag = dictionary2.Remove(itemInfo.rq);
                            }
                            owner.AU(itemInfo.I);

                            // Video records become CIV and Audio records become UIV. Any other
                            // media type yields NZV.I, which is added only if it is not null.
                            CIV item;
                            //如果mediaType是视频
                            if (itemInfo.sc == MediaType.Video) {
                                item = new CIV(group, itemInfo);

                            //如果mediaType是音频
                            } else if (itemInfo.sc == MediaType.Audio) {
                                item = new UIV(group, itemInfo);
                            } else {
                                item = NZV.I;
                            }
                            if (item != null) {
                                group.IG.ListAdd(item);
                                item.DH();
                            }
                        }
                        // Runs once per group, after all of its database items have been added.
                        group.IG.AcceptChanges();
                        group.DH();
                    }
                }
                // Kept items are appended after the database items, and only to groups the
                // database still lists. Kept items for any other group are dropped.
                foreach (KeyValuePair<string, Dictionary<string, CIV>> keyValuePair in keptItems) {
                    EIV group;
                    if (dictionary.TryGetValue(keyValuePair.Key, out group)) {
                        foreach (KeyValuePair<string, CIV> keyValuePair2 in keyValuePair.Value) {
                            group.IG.ListAdd(keyValuePair2.Value);
                        }
                    }
                }
            }
        }
    }
}
