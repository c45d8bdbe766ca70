/*
 * Holds the device's playlists and keeps them in step with the device database in both directions.
 * A load goes through KB or GZ, which throttle and merge requests, and then through DoSync on the
 * device's queue. DoSync rebuilds the list from stored records but keeps playlists with pending
 * local work. A save goes through LB, which asks each changed playlist for its operation and
 * passes those to the device. currentSync, lastSyncTick and syncState are shared between the
 * request side and the running sync, and OnSyncCompleted resets the first two when a sync
 * finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ZALRELIN.Device;

namespace A
{
    internal class ZLF : DataItemList<BMF, MNH>, LNH, ICollection, IEnumerable, WJK, UJK, QJK, TJK
    {
        private ZGF device;
        private SJK syncFlags = SJK.Local;
        private RJK syncState;
        private VJK mode = VJK.Autonomous;
        private RLK currentSync;
        private int lastSyncTick;

        public ZLF(ZGF device)
        {
            this.device = device;
        }

        /// <summary>
        /// The new playlist carries NewItem, so the next sync keeps it even before it reaches the
        /// store.
        /// </summary>
        public MNH JB(string title)
        {
            BMF playlist = new BMF(this, title);
            base.Add(playlist);
            return playlist;
        }

        public MMK KB(BKK callback, object state)
        {
            // syncState reads Syncing from the request onward, not only once DoSync starts.
            this.syncState = RJK.Syncing;
            RLK task = this.GZ(false, callback, state);
            bool success = task.FB();
            return task;
        }

        public RLK GZ(bool force, BKK callback, object state)
        {
            // An unforced request within 500 ms of the last finished sync gets an empty task
            // holding the callback. For example, a finish at tick 10000 and a call at 10300 gives
            // 300, below 500, so no sync starts. The int subtraction still gives the right gap
            // after TickCount wraps.
            if (!force && this.syncState == RJK.Synced && Environment.TickCount - this.lastSyncTick < 500)
            {
                return new RLK(null, null, callback, state);
            }
            RLK task = this.currentSync;
            // An unforced request made while a sync runs passes its callback and state to the
            // running task and returns that task, so unforced callers share one sync. A forced
            // request always starts a new task.
            if (!force && task != null)
            {
                task.UF(callback, state);
                return task;
            }
            // OnSyncCompleted is chained onto the caller's callback, so the in-flight slot and the
            // last-finish tick are updated when the task reports completion.
            callback += new BKK(this.OnSyncCompleted);
            // force is boxed as the task argument; DoSync casts it back to bool.
            task = new RLK(new DLK(this.DoSync), force, callback, state);
            bool queued = this.device.GZ.xy.BB(task);
            this.currentSync = task;
            return task;
        }

        public RLK KB(bool force)
        {
            return this.GZ(force, null, DOF.I);
        }

        private void OnSyncCompleted(object sender, CKK e)
        {
            this.currentSync = PVF.I;
            this.lastSyncTick = Environment.TickCount;
        }

        /// <summary>
        /// Synchronized locks this instance for the whole call, so two syncs on the same list run
        /// one after the other.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private bool DoSync(RLK task, object argument)
        {
            this.syncState = RJK.Syncing;
            // The Messengers bit of syncFlags is set again on each sync from the device value read
            // here.
            if (!this.device.GZ.PC.I.EB)
            {
                this.syncFlags &= ~SJK.Messengers;
            }
            else
            {
                this.syncFlags |= SJK.Messengers;
            }
            bool proceed = true;
            bool force = (bool)argument;
            IFF query = new IFF(this.device, force, null, DOF.I);
            // Only a forced sync asks the task, through KE, whether to continue. A false answer
            // marks the sync Canceled and leaves the list untouched.
            if (force)
            {
                proceed = task.KE(query);
            }
            if (proceed)
            {
                // PC.Z() runs before reading and PC.AB() runs in the finally, so the second call
                // still happens when reading throws.
                this.device.GZ.PC.Z();
                try
                {
                    using (EFF database = query.UF)
                    {
                        // Maps current playlists by id so records can be matched to objects
                        // already in use. Ids of 0 are left out, and for a repeated id the first
                        // playlist wins. After the clear, a playlist returns only through this
                        // map, so one with id 0 does not come back.
                        Dictionary<long, BMF> existing = new Dictionary<long, BMF>();
                        using (IEnumerator<MNH> enumerator = ((IEnumerable<MNH>)this).GetEnumerator())
                        {
                            while (enumerator.MoveNext())
                            {
                                BMF playlist = QSF.I(enumerator.Current);
                                long id = playlist.WC;
                                if (id != 0L)
                                {
                                    if (!existing.ContainsKey(id))
                                    {
                                        existing.Add(playlist.WC, playlist);
                                    }
                                }
                            }
                        }
                        // The records are read before the clear, so a failed read leaves the list
                        // as it was.
                        ICollection<BMF.AMF> records = database.DB();
                        base.ListClear();
                        int total = records.Count;
                        int processed = 0;
                        task.YF();
                        // The whole refill runs while holding the list's SyncRoot lock.
                        lock (base.SyncRoot)
                        {
                            // The lookup is passed by ref, so an instance built in
                            // GetPlaylistTrackIds for one record is reused for the later records.
                            IEF smartLookup = OVF.I;
                            foreach (BMF.AMF record in records)
                            {
                                processed++;
                                // Records with BB set are skipped, so their playlist drops out
                                // unless the final loop adds it back.
                                if (!record.BB)
                                {
                                    // position restarts at 0 for each record, numbering its
                                    // entries 0, 1, 2 in read order.
                                    int position = 0;
                                    BMF playlist;
                                    if (existing.TryGetValue(record.I, out playlist))
                                    {
                                        // A playlist with NewItem or SyncModified set is skipped
                                        // here and added back by the loop below. Stored data
                                        // therefore does not replace its pending work, and it
                                        // appears only once.
                                        if ((playlist.XC & (DJH.NewItem | DJH.SyncModified)) == 0)
                                        {
                                            // Only an Unchanged playlist has its entries reloaded;
                                            // one with other pending changes is put back as it is.
                                            if (playlist.BU == YVD.Unchanged)
                                            {
                                                playlist.IT.ListClear();
                                                ICollection<long> trackIds = this.GetPlaylistTrackIds(database, record, ref smartLookup);
                                                using (IEnumerator<long> trackEnumerator = trackIds.GetEnumerator())
                                                {
                                                    while (trackEnumerator.MoveNext())
                                                    {
                                                        long trackId = trackEnumerator.Current;
                                                        EMF item = new EMF(playlist, trackId, position++);
                                                        playlist.IT.ListAdd(item);
                                                        item.YQ();
                                                    }
                                                }
                                                base.ListAdd(playlist);
                                                playlist.YQ();
                                            }
                                            else
                                            {
                                                base.ListAdd(playlist);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A record with no live playlist gets a new object. Its
                                        // entries come from database.FB directly, without the
                                        // merge done in GetPlaylistTrackIds.
                                        playlist = new BMF(this, record);
                                        foreach (long trackId in database.FB(record.I))
                                        {
                                            EMF item = new EMF(playlist, trackId, position++);
                                            playlist.IT.ListAdd(item);
                                            item.YQ();
                                        }
                                        base.ListAdd(playlist);
                                        playlist.YQ();
                                    }
                                }
                            }
                            // Adds back every mapped playlist with pending flags, whether or not a
                            // record matched it.
                            foreach (KeyValuePair<long, BMF> entry in existing)
                            {
                                if ((entry.Value.XC & (DJH.NewItem | DJH.SyncModified)) != 0)
                                {
                                    base.ListAdd(entry.Value);
                                }
                            }
                        }
                        // Reached only after the refill completes; an exception skips this line,
                        // though the finally still runs.
                        this.syncState = RJK.Synced;
                        int count = base.GZ();
                    }
                }
                finally
                {
                    this.device.GZ.PC.AB();
                }
            }
            else
            {
                this.syncState = RJK.Canceled;
            }
            // True only for a sync that reached Synced; a canceled sync gives false.
            return this.syncState == RJK.Synced;
        }

        private ICollection<long> GetPlaylistTrackIds(EFF database, BMF.AMF record, ref IEF smartLookup)
        {
            // Built on first need from database.IB() and handed back through the ref parameter.
            if (smartLookup == null)
            {
                smartLookup = new IEF(this.Device, database.IB());
            }
            ICollection<long> trackIds = database.FB(record.I);
            try
            {
                // When ug is set, lookup ids are merged in only if their count differs from the
                // stored count. Stored [5,7] with lookup [5,7,9] gives [5,7,9], while stored [5,7]
                // with lookup [5,8] stays [5,7].
                if (record.ug)
                {
                    List<long> smartIds = smartLookup.zy(record.I);
                    if (smartIds.Count > 0)
                    {
                        if (smartIds.Count != trackIds.Count)
                        {
                            foreach (long trackId in smartIds)
                            {
                                if (!this.ContainsTrackId(trackId, trackIds))
                                {
                                    trackIds.Add(trackId);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure in the lookup or the merge is logged, and the ids gathered so far are
                // returned, so the sync goes on with the next record.
                OUK.I(XNF.I(123436), ex);
            }
            return trackIds;
        }

        private bool ContainsTrackId(long trackId, ICollection<long> trackIds)
        {
            bool result = false;
            try
            {
                // A null list, an empty list and ids of 0 or less all give false, so the caller
                // adds such lookup ids.
                if (trackIds != null)
                {
                    if (trackIds.Count > 0)
                    {
                        if (trackId > 0L)
                        {
                            using (IEnumerator<long> enumerator = trackIds.GetEnumerator())
                            {
                                while (enumerator.MoveNext())
                                {
                                    long current = enumerator.Current;
                                    if (trackId == current)
                                    {
                                        result = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                OUK.I(CPF.I(XNF.I(123487), ex.Message), NUK.Error);
            }
            return result;
        }

        public MMK LB(BKK callback, object state)
        {
            return this.LB(callback, null, state);
        }

        public MMK LB(BKK callback, DKK itemCallback, object state)
        {
            return this.GZ(callback, itemCallback, state);
        }

        public MMK GZ(BKK callback, DKK itemCallback, object state)
        {
            // device.AN() runs before the changes are gathered, and device.DN() runs after every
            // changed playlist's task has gone to device.GZ, in list order.
            this.device.AN();
            BMF[] changes = base.GetChanges();
            int index = 0;
            while (index < changes.Length)
            {
                BMF playlist = changes[index];
                // A playlist with nothing to send still yields a task whose operation is VQF.I,
                // and that task is passed on as well.
                this.device.GZ(playlist.GZ(itemCallback, state));
                index++;
            }
            return this.device.DN(callback, state);
        }

        MNH LNH.UD(object id)
        {
            return UD((long)id);
        }

        public BMF UD(long id)
        {
            // Returns the first playlist with this id, or null when none matches.
            using (IEnumerator<MNH> enumerator = ((IEnumerable<MNH>)this).GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    BMF playlist = QSF.I(enumerator.Current);
                    if (playlist.WC == id)
                    {
                        return playlist;
                    }
                }
            }
            return null;
        }

        public void GZ(long trackId)
        {
            using (IEnumerator<MNH> enumerator = ((IEnumerable<MNH>)this).GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    BMF playlist = QSF.I(enumerator.Current);
                    using (IEnumerator<NNH> itemEnumerator = ((IEnumerable<NNH>)playlist.IT).GetEnumerator())
                    {
                        while (itemEnumerator.MoveNext())
                        {
                            EMF item = RSF.I(itemEnumerator.Current);
                            // Every entry for the track, in every playlist, gets WT, except
                            // entries already Removed.
                            if (item.BU != YVD.Removed && item.OJ == trackId)
                            {
                                item.WT();
                            }
                        }
                    }
                }
            }
        }

        public ZGF Device { get { return this.device; } }

        public VJK OB { get { return this.mode; } }

        public RJK SyncState { get { return this.syncState; } }

        public SJK PB { get { return this.syncFlags; } }

        bool LNH.TL(MNH item)
        {
            return base.Contains(item);
        }

        void LNH.Clear()
        {
            base.Clear();
        }

        bool LNH.UL(MNH item)
        {
            return base.Remove(item);
        }

        void LNH.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        MNH LNH.get_VL(int index)
        {
            return base[index];
        }

        int QJK.SyncVersion { get { return base.HZ; } }
    }
}
