namespace A
{
    using System.Collections;
    using System.Collections.Generic;

    using IOSConnection;
    using WUL;
    using TPC.DeviceManager.DeviceHelper;
    using ZALRELIN.Device.IOS;

    using System;

    internal class UJF : ITK
    {
        private MJF applications;

        /// <summary>
        /// Fallback sizes keyed by exact, case-sensitive id; every key here also appears in
        /// systemApplicationIds with the same VZF argument.
        /// </summary>
        private static Dictionary<string, long> defaultSizes;

        /// <summary>
        /// Ids that amq compares ignoring case; some entries repeat, which only makes the scan
        /// visit them twice and does not change the result.
        /// </summary>
        private static readonly string[] systemApplicationIds;

        public UJF(MJF applications, ZALRELIN.Device.SyncCompletedHandler completed, object state)
            : base(completed, state)
        {
            this.applications = applications;
        }

        static UJF()
        {
            // The collection initializer calls Add, so two keys that decode to the same string
            // would throw during type initialization.
            defaultSizes = new Dictionary<string, long>
            {
                { VZF.I(1102), 1038090L },
                { VZF.I(1145), 5872025L },
                { VZF.I(1194), 11534336L },
                { VZF.I(1241), 253952L },
                { VZF.I(1296), 487424L },
                { VZF.I(1337), 753664L },
                { VZF.I(1366), 188416L },
                { VZF.I(1401), 2537553L },
                { VZF.I(1442), 1457520L },
                { VZF.I(1483), 2799697L },
                { VZF.I(1516), 10380902L },
                { VZF.I(1553), 2799697L },
                { VZF.I(1590), 479232L },
                { VZF.I(1629), 1237319L },
                { VZF.I(1668), 503808L },
                { VZF.I(1719), 249856L },
                { VZF.I(1752), 25899827L },
                { VZF.I(1787), 7769948L },
                { VZF.I(1816), 1048576L },
                { VZF.I(1849), 663552L },
                { VZF.I(1882), 1048576L },
                { VZF.I(1921), 7161774L },
                { VZF.I(1964), 225280L },
                { VZF.I(2001), 487424L },
                { VZF.I(2044), 1572864L },
                { VZF.I(2077), 49073356L },
                { VZF.I(2110), 1142947L },
                { VZF.I(2147), 9667870L },
                { VZF.I(2190), 4771020L },
                { VZF.I(2235), 2705326L },
                { VZF.I(2278), 2485125L },
                { VZF.I(2319), 638976L },
                { VZF.I(2350), 503808L },
                { VZF.I(2393), 28626124L },
                { VZF.I(2436), 28626124L },
                { VZF.I(2475), 28626124L },
                { VZF.I(2504), 28626124L }
            };
            // Every index from 0 to 85 is assigned below, so the array returned by XZF.I(86) must
            // have at least 86 slots or initialization throws.
            string[] ids = XZF.I(86);
            ids[0] = VZF.I(2001);
            ids[1] = VZF.I(2539);
            ids[2] = VZF.I(2190);
            ids[3] = VZF.I(1401);
            ids[4] = VZF.I(2600);
            ids[5] = VZF.I(1921);
            ids[6] = VZF.I(2629);
            ids[7] = VZF.I(1442);
            ids[8] = VZF.I(1366);
            ids[9] = VZF.I(2692);
            ids[10] = VZF.I(1629);
            ids[11] = VZF.I(2757);
            ids[12] = VZF.I(1296);
            ids[13] = VZF.I(2810);
            ids[14] = VZF.I(1719);
            ids[15] = VZF.I(2278);
            ids[16] = VZF.I(2845);
            ids[17] = VZF.I(2882);
            ids[18] = VZF.I(2935);
            ids[19] = VZF.I(2110);
            ids[20] = VZF.I(2980);
            ids[21] = VZF.I(2147);
            ids[22] = VZF.I(3019);
            ids[23] = VZF.I(3102);
            ids[24] = VZF.I(1241);
            ids[25] = VZF.I(3151);
            ids[26] = VZF.I(1102);
            ids[27] = VZF.I(3232);
            ids[28] = VZF.I(2235);
            ids[29] = VZF.I(1590);
            ids[30] = VZF.I(1849);
            ids[31] = VZF.I(3279);
            ids[32] = VZF.I(3312);
            ids[33] = VZF.I(1882);
            ids[34] = VZF.I(3347);
            ids[35] = VZF.I(3394);
            ids[36] = VZF.I(1787);
            ids[37] = VZF.I(3475);
            ids[38] = VZF.I(1752);
            ids[39] = VZF.I(3524);
            ids[40] = VZF.I(3559);
            ids[41] = VZF.I(3614);
            ids[42] = VZF.I(1816);
            ids[43] = VZF.I(1668);
            ids[44] = VZF.I(3695);
            ids[45] = VZF.I(2319);
            ids[46] = VZF.I(3738);
            ids[47] = VZF.I(1964);
            ids[48] = VZF.I(1553);
            ids[49] = VZF.I(3773);
            ids[50] = VZF.I(3852);
            ids[51] = VZF.I(3893);
            ids[52] = VZF.I(3928);
            ids[53] = VZF.I(3977);
            ids[54] = VZF.I(4032);
            ids[55] = VZF.I(4131);
            ids[56] = VZF.I(4131);
            ids[57] = VZF.I(3852);
            ids[58] = VZF.I(3893);
            ids[59] = VZF.I(4186);
            ids[60] = VZF.I(4221);
            ids[61] = VZF.I(4248);
            ids[62] = VZF.I(4287);
            ids[63] = VZF.I(4348);
            ids[64] = VZF.I(4399);
            ids[65] = VZF.I(4458);
            ids[66] = VZF.I(2350);
            ids[67] = VZF.I(3977);
            ids[68] = VZF.I(4489);
            ids[69] = VZF.I(2077);
            ids[70] = VZF.I(2044);
            ids[71] = VZF.I(1516);
            ids[72] = VZF.I(4538);
            ids[73] = VZF.I(1337);
            ids[74] = VZF.I(1483);
            ids[75] = VZF.I(4583);
            ids[76] = VZF.I(1194);
            ids[77] = VZF.I(1145);
            ids[78] = VZF.I(2504);
            ids[79] = VZF.I(2350);
            ids[80] = VZF.I(2393);
            ids[81] = VZF.I(2436);
            ids[82] = VZF.I(2475);
            ids[83] = VZF.I(4616);
            ids[84] = VZF.I(4691);
            ids[85] = VZF.I(4720);
            systemApplicationIds = ids;
        }

        /// <summary>
        /// Returns true whether or not the reader opens; only records read before the stop test
        /// fires are applied.
        /// </summary>
        protected override bool I(object state)
        {
            TQK record = default(TQK);
            using (HZE reader = new HZE(applications.IGB.PS.VC))
            {
                if (((QBF)reader).BB())
                {
                    if (reader.DB())
                    {
                        while (((QBF)reader).DB(ref record))
                        {
                            // The loop stops as soon as base.ZF is false, or at the first record
                            // whose VZF.I(903) field equals VZF.I(916) ignoring case; that record
                            // is not applied.
                            if (!base.ZF || string.Equals(record.GB(VZF.I(903), string.Empty), VZF.I(916), StringComparison.OrdinalIgnoreCase))
                            {
                                break;
                            }
                            UpdateApplications(record);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Works only on items already in the collection: entries whose id matches no WC are
        /// skipped, and nothing is added or removed here.
        /// </summary>
        private void UpdateApplications(TQK details)
        {
            // Indexing by WC lets each entry be matched with one lookup. Items with an empty WC
            // are left out, and when two items share a WC the later one wins.
            Dictionary<string, OJF> dictionary = new Dictionary<string, OJF>();
            OJF application;
            IEnumerator<HYH> enumerator = ((IEnumerable<HYH>)applications).GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    application = AAG.I(enumerator.Current);
                    if (!string.IsNullOrEmpty(application.WC))
                    {
                        dictionary[application.WC] = application;
                    }
                }
            }
            finally
            {
                if (enumerator != null)
                {
                    enumerator.Dispose();
                }
            }
            RQK entries = details.CB(VZF.I(933), IAG.I);
            object current;
            IEnumerator enumerator2 = entries.GetEnumerator();
            try
            {
                while (enumerator2.MoveNext())
                {
                    current = enumerator2.Current;
                    TQK entry = JAG.I(current);
                    if (entry != null)
                    {
                        // Entries that JAG.I does not turn into a TQK, or that have no id, are
                        // ignored.
                        string id = entry.I(VZF.I(600));
                        if (!string.IsNullOrEmpty(id))
                        {
                            OJF existing;
                            if (dictionary.TryGetValue(id, out existing))
                            {
                                // The same order holds for every matched entry: XZ, then the BT
                                // edits, then YZ and AU.
                                existing.XZ();
                                OJF.NJF info = existing.BT;
                                // x and Z are filled only when empty, so values set earlier (for
                                // example by VJF) are kept; AB, ad, ae, FB and GB are overwritten
                                // from every entry, and missing numbers become 0 through HB's
                                // default.
                                if (string.IsNullOrEmpty(info.x))
                                {
                                    info.x = id;
                                }
                                if (string.IsNullOrEmpty(info.Z))
                                {
                                    info.Z = entry.I(VZF.I(637));
                                }
                                info.AB = entry.I(VZF.I(956));
                                info.ad = entry.HB(VZF.I(965), 0L);
                                info.ae = entry.HB(VZF.I(998), 0L);
                                info.FB = entry.I(VZF.I(676));
                                info.GB = entry.I(VZF.I(1029));
                                // FB falls back to the VZF.I(729) field when the first value is
                                // empty or lacks VZF.I(1048); VJF.ReadEntry applies the same test
                                // to its id text.
                                if (string.IsNullOrEmpty(info.FB) || !info.FB.Contains(VZF.I(1048)))
                                {
                                    info.FB = entry.I(VZF.I(729));
                                }
                                // Flags are only ORed in and never cleared, so flags set earlier
                                // stay. Ids that amq accepts get CC; otherwise only items whose AB
                                // starts with VZF.I(1051) get CC or EC, chosen by the id prefix
                                // VZF.I(1078), and all other items keep their flags.
                                if (amq(id))
                                {
                                    info.ag |= IYH.CC;
                                    // A size of 0 or less counts as missing; a positive size from
                                    // the record is kept even for ids that are in the table.
                                    if (info.ae <= 0L)
                                    {
                                        info.ae = GetDefaultSize(id);
                                    }
                                }
                                else if (info.AB.StartsWith(VZF.I(1051)))
                                {
                                    if (id.StartsWith(VZF.I(1078), StringComparison.OrdinalIgnoreCase))
                                    {
                                        info.ag |= IYH.CC;
                                    }
                                    else {
                                        info.ag |= IYH.EC;
                                    }
                                }
                                existing.YZ();
                                existing.AU();
                            }
                        }
                    }
                }
            }
            finally
            {
                System.IDisposable disposable;
                if ((disposable = (enumerator2 as IDisposable)) != null)
                {
                    disposable.Dispose();
                }
            }
        }
        /// <summary>
        /// The lookup is case-sensitive and falls back to 2485125 when the id is absent. An id that
        /// amq matched ignoring case, by substring or by short length therefore gets 2485125 unless
        /// it equals a key exactly.
        /// </summary>
        private static long GetDefaultSize(string id)
        {
            long result;
            if (!defaultSizes.TryGetValue(id, out result))
            {
                result = 2485125L;
            }
            return result;
        }

        /// <summary>
        /// Returns false for null or empty ids. Otherwise returns true when the lowercased id
        /// contains VZF.I(1099), when the id is shorter than 4 characters (a 3-character id returns
        /// true before the list is scanned), or when it equals a systemApplicationIds entry
        /// ignoring case. VJF.ReadEntry also calls it, so both passes classify ids by the same
        /// rule.
        /// </summary>
        public static bool amq(string id)
        {
            bool result = false;
            if (!string.IsNullOrEmpty(id))
            {
                if (id.ToLower().Contains(VZF.I(1099)) || id.Length < 4)
                {
                    return true;
                }
                string systemId;
                string[] array = systemApplicationIds;
                int i = 0;
                // A linear scan that ends at the first case-insensitive match; with no match,
                // result stays false.
                while (i < (int)CAG.I(array))
                {
                    systemId = array[i];
                    if (string.Equals(id, systemId, StringComparison.OrdinalIgnoreCase))
                    {
                        result = true;
                        break;
                    }
                    i++;
                }
            }
            return result;
        }
    }
}
