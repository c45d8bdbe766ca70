using System;
using System.Collections.Generic;

using ZALRELIN;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS.iTunesDb;

namespace A {
    internal class MOV : YMN {
        private OJV device;
        /// <summary>
        /// Ensures this instance starts the sync session at most once.
        /// </summary>
        private bool syncSessionStarted;
        private ROV[] requests;

        public MOV(OJV I, ROV[] Z, ZALRELIN.Device.SyncCompletedHandler DL, object LL) : base(DL, LL) {
            device = I;
            requests = Z;
        }

        protected override bool I(object I) {
            bool flag = true;
            YV = requests.Length;
            flag = ProcessByMediaLibrary();
            if (!flag) {
                flag = ProcessByPlaylists();
            }
            foreach (ROV rov in requests) {
                if (!rov.IsCompleted) {
                    rov.YB();
                }
            }
            return flag;
        }

        private bool ProcessByMediaLibrary() {
            bool flag = false;
            DPB database = PZV.I(device.VW.DB);
            if (database != null) {
                GOB node = database.FY.JL;
                // A session is tried only when the node is missing or not Normal, no session has
                // been started yet, and JEN.Z is true. The node is read again after the finish
                // message, so the lookup below sees its new state.
                if (node == null || node.PW != ZALRELIN.Device.DeviceNodeStatus.Normal) {
                    if (!syncSessionStarted && JEN.Z) {
                        HUQ session = SZV.I(device.VW);
                        if (session != null) {
                            syncSessionStarted = true;
                            device.VW.XW(JUQ.PreWork);
                            try {
                                XJN start = device.VW.UL(KUQ.ToDevice, SDB.v1, null, OAV.I);
                                if (NB(start)) {
                                    XJN finish = device.VW.FL(FUQ.DeviceMessageSyncFinished, IntPtr.Zero, SDB.v1, null, OAV.I);
                                    bool finished = BB(finish, 20000);
                                    node = database.FY.JL;
                                }
                            } finally {
                                // NW(true) runs in finally after XW(PreWork), even when UL or FL
                                // throws.
                                device.VW.NW(true);
                            }
                        }
                    }
                }
                if (node != null) {
                    MQS library = IQS.I(node.BL, database.PY);
                    if (library != null) {
                        YV++;
                        // Each request is stored under item.AL. When GF is set and ZU is not
                        // empty, it is also stored under ZU; a repeated key keeps the last
                        // request. Example: A with AL a1, and B with AL b1, GF true and ZU b2,
                        // give a1→A, b1→B and b2→B.
                        Dictionary<string, object> requestsById = new Dictionary<string, object>();
                        foreach (ROV rov in requests) {
                            CIV item = rov.MediaItem;
                            requestsById[item.AL] = rov;
                            if (item.GF && !string.IsNullOrEmpty(item.ZU)) {
                                requestsById[item.ZU] = rov;
                            }
                            CV();
                        }
                        Dictionary<string, string> dictionary = IQS.I(library, requestsById);
                        IList<int> indexes = null;
                        flag = IQS.I(library, dictionary.Keys, ref indexes);
                        // Results are applied only when the lookup succeeds and returns exactly
                        // one index per dictionary entry.
                        if (flag && indexes.Count == dictionary.Count) {
                            int num = 0;
                            // Values and Keys of an unchanged Dictionary enumerate in the same
                            // order, so indexes[num] belongs to the same entry. num advances even
                            // when a value has no request, which keeps the two sequences aligned.
                            // A job receives YB(true) only when its index is 0.
                            foreach (string key in dictionary.Values) {
                                object request;
                                if (requestsById.TryGetValue(key, out request)) {
                                    YMN job = XZV.I(request);
                                    job.TW = indexes[num];
                                    job.YB(job.TW == 0);
                                }
                                num++;
                            }
                        }
                    }
                }
            }
            return flag;
        }

        private bool ProcessByPlaylists() {
            bool flag = false;
            CMV info = device.AW;
            string customName = info.CustomName;
            LPB database = BZV.I(device.VW.DB);
            if (database != null) {
                GOB node = database.FY.JL;
                if (node != null) {
                    // The name built from Manufacturer, DAV.I(110) and QC is passed to GQS.I
                    // together with CustomName and node.GL, and GQS.I yields the EQS candidates.
                    string text = VAV.I(info.Manufacturer, DAV.I(110), info.QC);
                    EQS[] array = GQS.I(text, customName, node.GL);
                    if (array != null && VZV.I(array) > 0) {
                        EQS[] array2 = array;
                        int num = 0;
                        while (num < VZV.I(array2)) {
                            EQS playlist = array2[num];
                            flag = true;
                            // &= does not short-circuit, so every request is tried against each
                            // candidate. The first candidate for which all requests succeed stops
                            // the scan; otherwise the result for the last candidate tried is
                            // returned.
                            foreach (ROV rov in requests) {
                                flag &= rov.YV(playlist);
                                CV();
                            }
                            if (flag) {
                                break;
                            }
                            num++;
                        }
                    }
                }
            }
            return flag;
        }
    }
}
