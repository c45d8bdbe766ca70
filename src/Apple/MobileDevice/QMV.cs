/*
 * Keeps the device's playlists in memory and moves them between the device database and the app in
 * both directions. For reading, JU queues a YMN on the device whose worker is LoadPlaylists;
 * OnSyncCompleted clears pendingSync and stamps lastSyncTick, which JU uses to merge overlapping
 * requests and to skip repeats within 500 ms. LoadPlaylists rebuilds the list from the database
 * but keeps playlists that have local edits, are new, or are awaiting deletion. For writing, the
 * LL and JU overloads queue one operation per changed playlist and then a final completion step.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Apple.MobileDevice
{
    internal class QMV : ZALRELIN.Device.DataItemList<VMV, EJP>, YJP, DRN, HIN
    {
        private LSV device;
        /// <summary>
        /// LoadPlaylists moves this from Synchronizing to either Synchronized or Failed; JU's 500
        /// ms shortcut applies only in Synchronized.
        /// </summary>
        private EIN syncState;
        /// <summary>
        /// The sync currently queued; non-forced requests join it instead of queuing another.
        /// </summary>
        private YMN pendingSync;
        /// <summary>
        /// Environment.TickCount at the last completed sync, compared against the 500 ms window in
        /// JU.
        /// </summary>
        private int lastSyncTick;
        /// <summary>
        /// LoadPlaylists sets or clears Writable from the device state on every load.
        /// </summary>
        private KIN accessFlags = KIN.Readable | KIN.Writable;
        private UIN capabilities = (UIN)3;

        public QMV(LSV device)
        {
            this.device = device;
        }

        public EJP Z(string title)
        {
            VMV playlist = new VMV(this, title);
            Add(playlist);
            return playlist;
        }

        /// <summary>
        /// Marks the collection Synchronizing before a non-forced request, then calls PL on the
        /// returned sync, which may be a joined sync or a shortcut YMN.
        /// </summary>
        public XJN I(ZALRELIN.Device.SyncCompletedHandler completed, object state)
        {
            syncState = EIN.Synchronizing;
            YMN sync = JU(false, completed, state);
            sync.PL();
            return sync;
        }

        /// <summary>
        /// There are three outcomes. A non-forced call within 500 ms of a completed sync returns a
        /// YMN with no worker; for example, lastSyncTick 1000 and TickCount 1300 give 300 &lt; 500.
        /// A non-forced call while a sync is pending adds its handlers to that sync and returns it.
        /// Otherwise a new YMN is queued; a forced call does this even when a sync is pending, and
        /// it replaces pendingSync. The difference is unchecked int arithmetic, so it stays correct
        /// across the counter's wrap.
        /// </summary>
        public YMN JU(bool force, ZALRELIN.Device.SyncCompletedHandler completed, object state)
        {
            if (!force)
            {
                if (syncState == EIN.Synchronized)
                {
                    if (Environment.TickCount - lastSyncTick < 500)
                    {
                        return new YMN(null, null, completed, state);
                    }
                }
            }

            YMN current = pendingSync;
            if (!force && current != null)
            {
                current.YV(completed, state);
                return current;
            }

            // OnSyncCompleted is chained after the caller's handler, so every completion clears
            // pendingSync and records the time.
            completed = (ZALRELIN.Device.SyncCompletedHandler)Delegate.Combine(completed, new ZALRELIN.Device.SyncCompletedHandler(OnSyncCompleted));
            YMN sync = new YMN(new OMN(LoadPlaylists), force, completed, state);
            // Stored before queueing; OnSyncCompleted sets this back to null.
            pendingSync = sync;
            device.JU.zn.LL(sync);
            return sync;
        }

        public YMN I(bool force)
        {
            return JU(force, null, null);
        }

        private void OnSyncCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
        {
            pendingSync = null;
            lastSyncTick = Environment.TickCount;
        }

        /// <summary>
        /// Synchronized locks on this instance, so loads of the same collection run one at a time;
        /// SyncRoot is also locked while the list is refilled.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private bool LoadPlaylists(YMN sync, object state)
        {
            syncState = EIN.Synchronizing;
            // Writable follows device.JU.ZW.I.BL on each load, so a device that turns read-only
            // loses it on the next load.
            if (!device.JU.ZW.I.BL)
            {
                accessFlags &= ~KIN.Writable;
            }
            else
            {
                accessFlags |= KIN.Writable;
            }

            bool proceed = true;
            // The state must be a boxed bool; it is read as the force flag and passed on to NOV.
            bool force = (bool)state;
            NOV reader = new NOV(device, force, null, null);
            // Only a forced load consults sync.NB; if NB returns false, the load ends as Failed
            // without touching the list.
            if (force)
            {
                proceed = sync.NB(reader);
            }

            if (proceed)
            {
                // ZW.Z and ZW.DL bracket the database work; the finally makes DL run even if
                // reading throws.
                device.JU.ZW.Z();
                try
                {
                    using (OOV database = reader.YV)
                    {
                        // Indexes the current playlists by NL before the list is cleared, so their
                        // objects and local state can be reused. Id 0 is skipped, and for a
                        // duplicate id the first playlist wins. A playlist not in this map, or one
                        // that neither matches a record below nor is flagged, is not carried into
                        // the new list.
                        Dictionary<long, VMV> existing = new Dictionary<long, VMV>();
                        foreach (EJP item in this)
                        {
                            VMV playlist = (VMV)item;
                            long id = playlist.NL;
                            if (id != 0)
                            {
                                if (!existing.ContainsKey(id))
                                {
                                    existing.Add(playlist.NL, playlist);
                                }
                            }
                        }

                        // Worked example: existing {5: A Unchanged, 7: B IsNew} and records [5, 9]
                        // give A with reloaded entries, a new playlist for 9, and then B appended
                        // at the end.
                        ListClear();
                        ICollection<VMV.BMV> records = database.QL();
                        sync.CV();
                        lock (SyncRoot)
                        {
                            XVV ruleCache = null;
                            foreach (VMV.BMV record in records)
                            {
                                // Records with LL set are skipped, so their playlists drop out of
                                // the list.
                                if (!record.LL)
                                {
                                    int position = 0;
                                    VMV playlist;
                                    if (existing.TryGetValue(record.I, out playlist))
                                    {
                                        // New or delete-pending playlists are skipped here and
                                        // appended after the loop, so a matching record does not
                                        // replace them.
                                        if ((playlist.GL & (BNP.IsNew | BNP.DeletePending)) == 0)
                                        {
                                            // Only unchanged playlists have their entries
                                            // reloaded, renumbered from 0 and given DH; a playlist
                                            // with local edits is kept as it is, entries included.
                                            if (playlist.WY == RKQ.Unchanged)
                                            {
                                                playlist.IG.ListClear();
                                                ICollection<long> itemIds = GetPlaylistItems(database, record, ref ruleCache);
                                                foreach (long itemId in itemIds)
                                                {
                                                    SMV entry = new SMV(playlist, itemId, position++);
                                                    playlist.IG.ListAdd(entry);
                                                    entry.DH();
                                                }

                                                base.ListAdd(playlist);
                                                playlist.DH();
                                            }
                                            else
                                            {
                                                base.ListAdd(playlist);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        playlist = new VMV(this, record);
                                        foreach (long itemId in GetPlaylistItems(database, record, ref ruleCache))
                                        {
                                            SMV entry = new SMV(playlist, itemId, position++);
                                            playlist.IG.ListAdd(entry);
                                            entry.DH();
                                        }

                                        base.ListAdd(playlist);
                                        playlist.DH();
                                    }
                                }
                            }

                            // Puts back each new or delete-pending playlist from the old list,
                            // after all the database playlists.
                            foreach (KeyValuePair<long, VMV> pair in existing)
                            {
                                if ((pair.Value.GL & (BNP.IsNew | BNP.DeletePending)) != 0)
                                {
                                    base.ListAdd(pair.Value);
                                }
                            }
                        }

                        syncState = EIN.Synchronized;
                        // Base JU runs only after a successful rebuild, when syncState is already
                        // Synchronized.
                        base.JU();
                    }
                }
                finally
                {
                    device.JU.ZW.DL();
                }
            }
            else
            {
                syncState = EIN.Failed;
            }

            return syncState == EIN.Synchronized;
        }

        /// <summary>
        /// Returns the item ids stored for the record; when the record has vm set, it also appends
        /// ids from the rule cache that are missing. The cache is built once per load through the
        /// ref argument and shared by all records.
        /// </summary>
        private ICollection<long> GetPlaylistItems(OOV database, VMV.BMV record, ref XVV ruleCache)
        {
            if (ruleCache == null)
            {
                ruleCache = new XVV(Device, database.SL());
            }

            ICollection<long> itemIds = database.VL(record.I);
            try
            {
                if (record.vm)
                {
                    List<long> ruleIds = ruleCache.abr(record.I);
                    if (ruleIds.Count > 0)
                    {
                        // The merge is skipped when both counts are equal. Example: stored [1, 2]
                        // and rule ids [1, 2, 3] give [1, 2, 3].
                        if (ruleIds.Count != itemIds.Count)
                        {
                            foreach (long current in ruleIds)
                            {
                                if (!ContainsId(current, itemIds))
                                {
                                    itemIds.Add(current);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, and the ids gathered so far are still returned.
                JKN.I(DAV.I(148334), ex);
            }

            return itemIds;
        }

        /// <summary>
        /// A linear search that returns false for null or empty ids, or for an id of 0 or less, so
        /// GetPlaylistItems always appends such a rule id. Exceptions are logged and treated as not
        /// found.
        /// </summary>
        private bool ContainsId(long id, ICollection<long> ids)
        {
            bool result = false;
            try
            {
                if (ids != null)
                {
                    if (ids.Count > 0 && id > 0L)
                    {
                        foreach (long current in ids)
                        {
                            if (id == current)
                            {
                                result = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                JKN.I(BTV.I(DAV.I(148385), ex.Message), MKN.Error);
            }

            return result;
        }

        public XJN LL(ZALRELIN.Device.SyncCompletedHandler completed, object state)
        {
            return LL(completed, null, state);
        }

        public XJN LL(ZALRELIN.Device.SyncCompletedHandler completed, ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object state)
        {
            return JU(completed, itemCompleted, state);
        }

        /// <summary>
        /// Calls device.OM first, then queues one operation for each changed playlist from
        /// GetChanges, and returns the device's SM result, which carries the overall completion
        /// handler.
        /// </summary>
        public XJN JU(ZALRELIN.Device.SyncCompletedHandler completed, ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object state)
        {
            device.OM();
            VMV[] changes = GetChanges();
            for (int i = 0; i < changes.Length; i++)
            {
                VMV change = changes[i];
                device.JU(change.JU(itemCompleted, state));
            }

            return device.SM(completed, state);
        }

        EJP YJP.UQ(object I)
        {
            return UQ((long)I);
        }

        /// <summary>
        /// Returns the first playlist whose NL equals id, or null.
        /// </summary>
        public VMV UQ(long id)
        {
            foreach (EJP item in this)
            {
                VMV playlist = (VMV)item;
                if (playlist.NL == id)
                {
                    return playlist;
                }
            }

            return null;
        }

        /// <summary>
        /// Calls FG on every entry, across all playlists, whose EX is itemId, skipping entries
        /// whose WY is Deleted.
        /// </summary>
        public void JU(long itemId)
        {
            foreach (EJP item in this)
            {
                VMV playlist = (VMV)item;
                foreach (KJP child in playlist.IG)
                {
                    SMV entry = (SMV)child;
                    if (entry.WY != RKQ.Deleted)
                    {
                        if (entry.EX == itemId)
                        {
                            entry.FG();
                        }
                    }
                }
            }
        }

        public LSV Device
        {
            get { return device; }
        }

        /// <summary>
        /// Fixed at (UIN)3; nothing in this class changes it.
        /// </summary>
        public UIN WL
        {
            get { return capabilities; }
        }

        public EIN SyncState
        {
            get { return syncState; }
        }

        public KIN DL
        {
            get { return accessFlags; }
        }

        bool YJP.CI(EJP I)
        {
            return Contains(I);
        }

        void YJP.Clear()
        {
            Clear();
        }

        bool YJP.UI(EJP I)
        {
            return Remove(I);
        }

        void YJP.RemoveAt(int I)
        {
            RemoveAt(I);
        }

        EJP YJP.get_DR(int I)
        {
            return this[I];
        }

        /// <summary>
        /// Taken from the base list's AU.
        /// </summary>
        int HIN.SyncVersion
        {
            get { return AU; }
        }
    }
}
