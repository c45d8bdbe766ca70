/*
 * Keeps the list of ZPV items for one device and reloads it from the device. Load runs inside a
 * YMN task. It first runs a JOV task and keeps only items whose flags have BNP.I. It then reads
 * category names and ZPV records from the JOV reader and rebuilds each new ZPV together with its
 * EPV entries. Saving goes the other way: LL collects the changed ZPV items into a QAN batch
 * through their own JU, hands the batch to the device connection, and starts the device with SM.
 * JU(NAP, RAP) picks matching entries across all items and hands each one to the connection as its
 * own task.
 */
namespace A
{
    using ZALRELIN.Device;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    
    internal class TPV : DataItemList<ZPV, AJP>, HJP, ICollection, IEnumerable, DRN, CIN, HIN, FIN
    {
        private ZIV device;
        /// <summary>
        /// Set to EIN.I when Load starts and to EIN.Z only after a complete load; a false NB result
        /// or an exception leaves it at EIN.I.
        /// </summary>
        private EIN syncState;
        
        public TPV(ZIV device)
        {
            this.device = device;
        }
        
        public XJN I(SyncCompletedHandler completed, object state)
        {
            YMN task = this.JU(completed, state);
            // Built with refresh true and started at once through PL.
            task.PL();
            return task;
        }
        
        public YMN JU(SyncCompletedHandler completed, object state)
        {
            return new YMN(new OMN(this.Load), true, completed, state);
        }
        
        public YMN I(bool refresh)
        {
            // Returns an unstarted task; Load reads a bool refresh flag from its state argument.
            return new YMN(new OMN(this.Load), refresh);
        }
        
        /// <summary>
        /// Synchronized on this instance, so two tasks cannot run Load at the same time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private bool Load(YMN task, object state)
        {
            this.syncState = EIN.I;
            JKN.I("Determining device file system structure...", MKN.I);
            task.YV = 3;
            bool refresh = ((bool)state);
            JOV loadTask = new JOV(this.device, refresh, null, OAV.I);
            // NB runs the JOV task; when it returns false, Load stops before the list is changed,
            // so the current items stay.
            if (!task.NB(loadTask))
            {
                return false;
            }
            // Items with BNP.I survive the reload, and records whose key ka matches one of them
            // are skipped below, so a kept item is not added twice. Dictionary.Add throws if two
            // kept items share a key.
            Dictionary<string, ZPV> kept = new Dictionary<string, ZPV>();
            for (int i = (base.Count - 1); (i >= 0); i--)
            {
                ZPV podcast = XGV.I(base[i]);
                if (((podcast.GL & BNP.I) == BNP.I))
                {
                    kept.Add(podcast.Key, podcast);
                }
            }
            base.ListClear();
            foreach (ZPV keptPodcast in kept.Values)
            {
                base.ListAdd(keptPodcast);
            }
            task.CV();
            // adn is paired with ado in the finally block, so ado runs even when reading throws.
            this.device.adn();
            try
            {
                // The reader from the finished JOV task is disposed when this block ends.
                using (LRV reader = loadTask.YV)
                {
                    IList<EIV.YIV> categories = reader.DL();
                    Dictionary<HNP, string> categoryNames = new Dictionary<HNP, string>();
                    foreach (EIV.YIV category in categories)
                    {
                        // Only categories with rm equal to 0 supply names, and the first name seen
                        // for an HNP wins.
                        if ((category.rm == 0))
                        {
                            if (!categoryNames.ContainsKey(category.rl))
                            {
                                categoryNames.Add(category.rl, category.rk);
                            }
                        }
                    }
                    string fallbackName;
                    // If HNP.ii has no name, it takes the HNP.ih name; for example, with only ih
                    // mapped to a key, records marked ii resolve to that same key.
                    if (!categoryNames.ContainsKey(HNP.ii))
                    {
                        if (categoryNames.TryGetValue(HNP.ih, out fallbackName))
                        {
                            categoryNames.Add(HNP.ii, fallbackName);
                        }
                    }
                    IList<ZPV.HPV> records = reader.LL();
                    foreach (ZPV.HPV record in records)
                    {
                        // Only records whose kc is WRV.Z and whose key is not already kept are
                        // loaded.
                        if ((record.kc == WRV.Z))
                        {
                            if (!kept.ContainsKey(record.ka))
                            {
                                this.device.JU(record.I);
                                string categoryKey;
                                // TryGetValue leaves categoryKey null when kd has no name, and the
                                // ZPV is still built with that null key.
                                categoryNames.TryGetValue(record.kd, out categoryKey);
                                ZPV podcast = new ZPV(this.device, categoryKey, record);
                                base.ListAdd(podcast);
                                IList<EPV.YPV> episodeRecords = reader.WL(podcast);
                                foreach (EPV.YPV episodeRecord in episodeRecords)
                                {
                                    // Unlike the ZPV, an entry record whose ki has no name is
                                    // skipped entirely.
                                    if (categoryNames.TryGetValue(episodeRecord.ki, out categoryKey))
                                    {
                                        EPV episode = new EPV(podcast, categoryKey, episodeRecord);
                                        // Entries go in through ListAdd, DH is called on each, and
                                        // DH runs on the ZPV only once all its entries are added.
                                        podcast.IG.ListAdd(episode);
                                        episode.DH();
                                    }
                                }
                                podcast.DH();
                            }
                        }
                    }
                }
                // Runs only after every record is read; an exception skips both this call and the
                // EIN.Z state.
                base.JU();
                this.syncState = EIN.Z;
                return true;
            }
            finally
            {
                this.device.ado();
            }
        }
        
        public XJN LL(SyncCompletedHandler completed, object state)
        {
            return this.LL(completed, null, state);
        }
        
        public XJN LL(SyncCompletedHandler completed, SyncItemCompletedHandler itemCompleted, object state)
        {
            // Order matters: OM first, then the batch is handed to the connection, then SM starts
            // it with the caller's completed handler and state.
            this.device.OM();
            this.device.Connection.I(this.JU(null, itemCompleted, state));
            return this.device.SM(completed, state);
        }
        
        internal YMN JU(SyncCompletedHandler completed, SyncItemCompletedHandler itemCompleted, object state)
        {
            // The outer QAN gets the completed handler, and each changed ZPV adds its own batch,
            // which also holds tasks for its changed entries and receives itemCompleted.
            QAN batch = new QAN(completed, null, null, state);
            ZPV podcast;
            ZPV[] changes = this.GetChanges();
            for (int i = 0; (i < RGV.I(changes)); i++)
            {
                podcast = changes[i];
                batch.YV(podcast.JU(itemCompleted, state));
            }
            return batch;
        }
        
        public AJP Z(object categoryKey, string title)
        {
            return this.Z(categoryKey, TJP.Z, title);
        }
        
        public AJP Z(object categoryKey, TJP kind, string title)
        {
            // The new ZPV gets its id, key and full flag set, including pending BNP.DL, from the
            // four-argument ZPV constructor.
            ZPV podcast = new ZPV(this.device, NGV.I(categoryKey), kind, title);
            this.Add(podcast);
            return podcast;
        }
        
        internal void JU(NAP media, RAP category)
        {
            foreach (AJP podcast in (IEnumerable<AJP>)this)
            {
                foreach (object entry in (IEnumerable)podcast.IG)
                {
                    EPV episode = IGV.I(entry);
                    // Matches on media key EX against the media's NL and category key BZ against
                    // the category's NL, using object.Equals. A match whose WY is already RKQ.DL
                    // is skipped; otherwise FG is called and its task is queued with no item
                    // callback.
                    if ((object.Equals(episode.EX, ((RJP)media).NL) && object.Equals(episode.BZ, ((RJP)category).NL)))
                    {
                        if ((episode.WY != RKQ.DL))
                        {
                            episode.FG();
                            this.device.Connection.I(episode.JU(null, OAV.I));
                        }
                    }
                }
            }
        }
        
        AJP HJP.UQ(object key)
        {
            return this.UQ(NGV.I(key));
        }
        
        public AJP UQ(string key)
        {
            // Returns the first ZPV whose Key matches through YTV.I, or null.
            foreach (AJP item in (IEnumerable<AJP>)this)
            {
                ZPV podcast = XGV.I(item);
                if (YTV.I(podcast.Key, key))
                {
                    return podcast;
                }
            }
            return null;
        }
        
        public UIN WL
        {
            get
            {
                return UIN.I;
            }
        }
        
        public EIN SyncState
        {
            get
            {
                return this.syncState;
            }
        }
        
        public KIN DL
        {
            get
            {
                return KIN.DL;
            }
        }
        
        bool HJP.CI(AJP item)
        {
            return this.Contains(item);
        }
        
        void HJP.Clear()
        {
            this.Clear();
        }
        
        bool HJP.UI(AJP item)
        {
            return this.Remove(item);
        }
        
        void HJP.RemoveAt(int index)
        {
            this.RemoveAt(index);
        }
        
        AJP HJP.get_DR(int index)
        {
            return this[index];
        }
        
        int HIN.SyncVersion
        {
            get
            {
                // Reports the base list's AU value.
                return base.AU;
            }
        }
    }
}
