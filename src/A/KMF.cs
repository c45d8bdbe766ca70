/*
 * Holds the device's list collection, item collection and work queue. AB refreshes them: it runs
 * an optional list load, then Refresh, which clears the lists, queues an LJF and waits for the
 * queue. OnRefreshCompleted then sets both sync states. Save operations from LMF and MMF reach the
 * queue through Schedule, and ApplyChanges runs queued HJF changes through an MJF. GetIdForName
 * gives each name a GUID id and records primary and secondary defaults.
 */
namespace A
{
    using F;
    using System;
    using System.Collections.Generic;
    using ZALRELIN.Device;

    internal class KMF : JOH, XJK, IDisposable, IJH, YMH
    {
        private CNF connection;
        private POH library;
        private LMF lists;
        private MMF items;
        private WNK queue;
        /// <summary>
        /// Set by GetIdForName to the first id and name for each flag; ResolveName returns the
        /// default names.
        /// </summary>
        internal string primaryDefaultId;
        internal string primaryDefaultName;
        internal string secondaryDefaultId;
        internal string secondaryDefaultName;
        private Dictionary<string, string> idsByName;
        internal int nextListId;
        /// <summary>
        /// Incremented by MMF.JB, so item ids are unique across all of this object's item
        /// collections.
        /// </summary>
        internal int nextItemId;
        /// <summary>
        /// True from the start of Refresh until OnRefreshCompleted runs.
        /// </summary>
        internal bool refreshing;
        internal IList<string> trackedNames;

        ~KMF()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the explicit Dispose path calls queue.I(); the finalizer's call does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.queue.I();
            }
        }

        /// <summary>
        /// A non-empty name is returned unchanged. Null or empty gives the flag's default name,
        /// which stays null until GetIdForName records one.
        /// </summary>
        internal string ResolveName(string name, bool primary)
        {
            if (!string.IsNullOrEmpty(name))
            {
                return name;
            }
            if (primary)
            {
                return this.primaryDefaultName;
            }
            return this.secondaryDefaultName;
        }

        /// <summary>
        /// Each distinct name, with null counted as empty, gets one uppercase 36-character GUID
        /// that is reused later. A new name other than one fixed string, compared ignoring case,
        /// becomes its flag's default when none is set. Example: "A" then "B" with primary true
        /// give two ids, and "A" stays the default. The map is shared by both flags, so "A" with
        /// primary false returns A's id and sets no secondary default.
        /// </summary>
        internal string GetIdForName(string name, bool primary)
        {
            if (this.idsByName == null)
            {
                this.idsByName = new Dictionary<string, string>();
            }
            if (name == null)
            {
                name = string.Empty;
            }
            string str = string.Empty;
            if (!this.idsByName.TryGetValue(name, out str))
            {
                str = Guid.NewGuid().ToString().ToUpper();
                if (!string.Equals(name, XNF.I(0x1E4E9), StringComparison.OrdinalIgnoreCase))
                {
                    if (primary)
                    {
                        if (string.IsNullOrEmpty(this.primaryDefaultId))
                        {
                            this.primaryDefaultId = str;
                            this.primaryDefaultName = name;
                        }
                    }
                    else if (string.IsNullOrEmpty(this.secondaryDefaultId))
                    {
                        this.secondaryDefaultId = str;
                        this.secondaryDefaultName = name;
                    }
                }
                this.idsByName.Add(name, str);
            }
            if (string.IsNullOrEmpty(str))
            {
                if (primary)
                {
                    str = this.primaryDefaultId;
                }
                else
                {
                    str = this.secondaryDefaultId;
                }
            }
            return str;
        }

        public int ZM
        {
            get
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns true whatever count queue.I() reports.
        /// </summary>
        public bool AN()
        {
            int num = this.queue.I();
            return true;
        }

        public void BN()
        {
            this.queue.I();
        }

        public MMK DN()
        {
            return this.DN(null, DOF.I);
        }

        public MMK DN(BKK callback, object state)
        {
            return this.queue.I(callback, state);
        }

        internal void Enqueue(RLK operation)
        {
            this.queue.I(operation);
        }

        internal void Schedule(RLK operation)
        {
            this.queue.Z(operation);
        }

        internal MMK RunQueued(RLK operation, BKK callback, object state)
        {
            return this.queue.I(operation, callback, state);
        }

        public MMK GZ(BKK callback, object state)
        {
            return this.queue.Z(callback, state);
        }

        /// <summary>
        /// Does nothing and returns true when queue.AB is zero or less.
        /// </summary>
        private bool FlushChanges(RLK operation, object state)
        {
            return ((this.queue.AB <= 0) || this.ApplyChanges(operation, DOF.I));
        }

        /// <summary>
        /// First sets the lists' CB flag through GZ(). With no queued HJF entries the result is
        /// true; otherwise it waits on an MJF through operation.KE.
        /// </summary>
        private bool ApplyChanges(RLK operation, object state)
        {
            this.lists.GZ();
            bool flag = true;
            HJF[] arraych = this.queue.I<HJF>();
            if (arraych.Length > 0)
            {
                flag = operation.KE(new MJF(this, arraych, null, DOF.I), 1.0);
            }
            return flag;
        }

        public MMK AB(BKK callback, object state)
        {
            return this.AB(true, callback, state);
        }

        /// <summary>
        /// The list load, an unstarted EJF, is added ahead of Refresh only when reloadLists is set
        /// and the lists are not Synced; the GNK is started before it is returned.
        /// </summary>
        public MMK AB(bool reloadLists, BKK callback, object state)
        {
            GNK asynch = new GNK(callback, state);
            if (reloadLists && (this.lists.SyncState != RJK.Synced))
            {
                asynch.UF(this.lists.GZ(false, null, DOF.I));
            }
            asynch.UF(new RLK(new DLK(this.Refresh), DOF.I));
            bool flag = asynch.FB();
            return asynch;
        }

        /// <summary>
        /// Returns true at once when the lists are Synced and empty and TM is 0. Otherwise it sets
        /// refreshing, clears the lists, queues an LJF and waits on DN, whose completion runs
        /// OnRefreshCompleted.
        /// </summary>
        private bool Refresh(RLK operation, object state)
        {
            if ((this.lists.SyncState == RJK.Synced) && ((this.lists.Count == 0) && (this.TM == 0)))
            {
                return true;
            }
            this.refreshing = true;
            bool flag = this.AN();
            this.lists.Clear();
            this.queue.I(new LJF(this, null, DOF.I));
            return operation.EE(this.DN(new BKK(this.OnRefreshCompleted), DOF.I));
        }

        /// <summary>
        /// Always sets CB and clears refreshing. On success it accepts list changes, clears the
        /// items, calls TVD's GZ and marks both collections Synced. Any other result marks only the
        /// lists Failed.
        /// </summary>
        private void OnRefreshCompleted(object sender, CKK result)
        {
            this.lists.GZ();
            this.refreshing = false;
            if (result.IB == AKK.Succeeded)
            {
                this.lists.AcceptChanges();
                this.items.ListClear();
                int num = ((TVD) this.lists).GZ();
                this.lists.SyncState = RJK.Synced;
                this.items.SyncState = RJK.Synced;
            }
            else
            {
                this.lists.SyncState = RJK.Failed;
            }
        }

        /// <summary>
        /// Music and Video complete at once with a GMK when the lists are Synced, and otherwise
        /// start KB. Playlist reloads lists only when NC.CR.Major is below 6. Any other kind
        /// throws.
        /// </summary>
        public MMK BB(ZMH kind, BKK callback, object state)
        {
            switch (kind)
            {
                case ZMH.Music:
                case ZMH.Video:
                    if (this.lists.SyncState == RJK.Synced)
                    {
                        return new GMK(true, callback, state);
                    }
                    return this.lists.KB(callback, state);

                case ZMH.Playlist:
                    return this.AB(this.connection.NC.CR.Major < 6, callback, state);
            }
            throw new ArgumentOutOfRangeException(XNF.I(0x11CB));
        }

        /// <summary>
        /// Photo gives null. Other kinds start an XBB when PC.I.AB is false. Otherwise, when
        /// PC.I.BB is false and the kind is not Playlist, they start an ABB. Every remaining case
        /// gives null.
        /// </summary>
        public MMK CB(ZMH kind, BKK callback, object state)
        {
            if (kind != ZMH.Photo)
            {
                if (!this.connection.PC.I.AB)
                {
                    XBB xbb = new XBB(this.connection.PC, callback, state);
                    bool flag = xbb.FB();
                    return xbb;
                }
                if (!this.connection.PC.I.BB && (kind != ZMH.Playlist))
                {
                    ABB abb = new ABB(this.connection.PC, callback, state);
                    abb.FB();
                    return abb;
                }
            }
            return null;
        }

        internal bool IsRefreshing
        {
            get
            {
                return this.refreshing;
            }
        }

        public CNF Connection
        {
            get
            {
                return this.connection;
            }
        }

        /// <summary>
        /// While GN.CB is false, the stored GN.Z is returned. Otherwise Synced lists sum their IT
        /// counts, so lists of 3 and 4 items give 7. Failing that, Synced items give their own
        /// count, and anything else gives 0.
        /// </summary>
        public int TM
        {
            get
            {
                if (!this.lists.GN.CB)
                {
                    return this.lists.GN.Z;
                }
                if (this.lists.SyncState == RJK.Synced)
                {
                    int count = 0;
                    foreach (QMF list in this.lists)
                    {
                        count += list.IT.Count;
                    }
                    return count;
                }
                if (this.items.SyncState == RJK.Synced)
                {
                    return this.items.Count;
                }
                return 0;
            }
        }

        NOH JOH.ET
        {
            get
            {
                return this.lists;
            }
        }

        public LMF ET
        {
            get
            {
                return this.lists;
            }
        }

        MOH JOH.FT
        {
            get
            {
                return this.FT;
            }
        }

        public MMF FT
        {
            get
            {
                return this.items;
            }
        }

        public POH IB
        {
            get
            {
                return this.library;
            }
        }

        public string[] GB
        {
            get
            {
                return AHF.I;
            }
        }

        public OIH HB
        {
            get
            {
                return MYH.AB(this.connection.NC.ScreenSize, MediaType.AudioVideo, UFE.Phone);
            }
        }

        JJH IJH.IB
        {
            get
            {
                return (JJH) 46;
            }
        }

        /// <summary>
        /// Both accessors are empty, so added handlers are dropped and never called.
        /// </summary>
        public event KOH YM
        {
            add
            {
            }
            remove
            {
            }
        }

        public ROH PM(string name, string path, SOH source, BKK callback, out MMK operation)
        {
            throw new NotSupportedException();
        }
    }
}
