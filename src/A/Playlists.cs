/*
 * Keeps a device's playlists and their items as change-tracked lists and moves them between the
 * device and memory. PlaylistCollection.Download rebuilds the list from a database read through
 * MFF. It keeps playlists still flagged Pending and those carrying every UploadExcludeMask bit,
 * then builds a Playlist with its PlaylistItems for each device row. Uploads go the other way:
 * each changed playlist's CreateSyncTask picks an operation from its change state BU and its DJH
 * flags, appends one task per changed item, and the whole GNK is handed to the device's GZ member.
 * SyncProviderBase passes its calls through to the IHF queue taken from its context's PC and hands
 * out increasing sequence numbers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using ZALRELIN.Device;


namespace A
{
    /// <summary>
    /// Holds the playlists of one device and offers the download and upload entry points. SyncState
    /// reads Synchronizing while Download runs and Synchronized after a download that completes.
    /// </summary>
    internal class PlaylistCollection : DataItemList<Playlist, GNH>, INH, System.Collections.ICollection, System.Collections.IEnumerable, WJK, UJK, QJK, TJK
    {
        private PKF device;
        /// <summary>
        /// Holds default(RJK) until Download first runs; only Download writes it.
        /// </summary>
        private RJK syncState;

        public PlaylistCollection(PKF device)
        {
            this.device = device;
        }

        /// <summary>
        /// Builds the task with GZ, calls its FB, and returns that same task as the MMK result.
        /// </summary>
        public MMK KB(BKK callback, object state)
        {
            RLK task = GZ(callback, state);
            bool started = task.FB();
            return task;
        }

        public RLK GZ(BKK callback, object state)
        {
            // Same as KB(bool) with fullRefresh fixed to true, plus a completion callback and
            // caller state.
            return new RLK(new DLK(Download), true, callback, state);
        }

        public RLK KB(bool fullRefresh)
        {
            return new RLK(new DLK(Download), fullRefresh);
        }

        /// <summary>
        /// Synchronized locks on this instance for the whole call, so two downloads on the same
        /// collection cannot interleave their clear-and-rebuild of the list.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private bool Download(RLK task, object state)
        {
            // Set first so SyncState reads Synchronizing for the whole rebuild.
            syncState = RJK.Synchronizing;
            OUK.I("Downloading from menu", NUK.Information);
            task.UF = 3;
            // The task's state must be a boxed bool; a null or any other type makes this cast
            // throw.
            bool fullRefresh = (bool)state;
            MFF reader = new MFF(device, fullRefresh, null, DOF.I);
            // When KE fails the method returns before the list is touched, so the in-memory
            // playlists stay as they were.
            if (!task.KE(reader))
            {
                return false;
            }
            List<Playlist> pending = new List<Playlist>();
            Dictionary<string, Playlist> excluded = new Dictionary<string, Playlist>();
            // Walks backward, so pending collects the playlists in reverse order; the re-add loop
            // below walks it backward again to restore the original order. For example, pending
            // playlists at indexes 1 and 4 are collected as 4, 1 and re-added as 1, then 4.
            for (int index = base.Count - 1; index >= 0; index--)
            {
                Playlist existing = JSF.I(base[index]);
                // The Pending bit is set by the constructor for locally created playlists and
                // cleared by OnAdded, so playlists not yet added on the device survive the
                // rebuild.
                if ((existing.XC & DJH.Pending) == DJH.Pending)
                {
                    pending.Add(existing);
                }
                // Only a playlist carrying every bit of UploadExcludeMask counts here. Device rows
                // with its PersistentId are then not rebuilt below; the held playlist is put back
                // instead.
                if ((existing.XC & DJH.UploadExcludeMask) == DJH.UploadExcludeMask)
                {
                    // Dictionary.Add throws ArgumentException if two held playlists share a
                    // PersistentId.
                    excluded.Add(existing.PersistentId, existing);
                }
            }
            // Everything not kept is dropped; the kept playlists are put back before any device
            // rows are read.
            base.ListClear();
            for (int index = pending.Count - 1; index >= 0; index--)
            {
                base.ListAdd(pending[index]);
            }
            // A playlist that is both pending and excluded was already re-added above; the
            // Contains check stops it being added twice.
            foreach (Playlist kept in excluded.Values)
            {
                if (!pending.Contains(kept))
                {
                    base.ListAdd(kept);
                }
            }
            task.YF();
            // Paired with device.abr in the finally block, so abr runs even if reading the
            // database throws.
            device.abq();
            try
            {
                // The database from reader.UF is disposed when this block ends, before the version
                // step below.
                using (YKF database = reader.UF)
                {
                    IList<SKF.RKF> containers = database.AB();
                    // Maps each category qj to the first container id qi seen for it. Only rows
                    // whose qk is 0 count, and later rows with the same qj are ignored.
                    Dictionary<QJH, string> containerIds = new Dictionary<QJH, string>();
                    foreach (SKF.RKF container in containers)
                    {
                        if (container.qk == 0)
                        {
                            if (!containerIds.ContainsKey(container.qj))
                            {
                                containerIds.Add(container.qj, container.qi);
                            }
                        }
                    }
                    string documentId;
                    // When no DocumentText container was listed, DocumentText falls back to the
                    // Document container id, so rows of that category still resolve.
                    if (!containerIds.ContainsKey(QJH.DocumentText))
                    {
                        if (containerIds.TryGetValue(QJH.Document, out documentId))
                        {
                            containerIds.Add(QJH.DocumentText, documentId);
                        }
                    }
                    // Only rows whose Status equals ZKF.Z become playlists. A row whose
                    // PersistentId is held in excluded is skipped, so the held playlist stands in
                    // for it.
                    IList<Playlist.PlaylistData> playlistRows = database.BB();
                    foreach (Playlist.PlaylistData row in playlistRows)
                    {
                        if (row.Status == ZKF.Z)
                        {
                            if (!excluded.ContainsKey(row.PersistentId))
                            {
                                device.GZ(row.Id);
                                string containerId;
                                // When the category has no container, TryGetValue leaves
                                // containerId null and the playlist is still built, with a null
                                // container id.
                                bool found = containerIds.TryGetValue(row.Category, out containerId);
                                Playlist playlist = new Playlist(device, containerId, row);
                                base.ListAdd(playlist);
                                // Item rows are read per playlist with CB, after the playlist is
                                // already in the list.
                                IList<PlaylistItem.PlaylistItemData> itemRows = database.CB(playlist);
                                foreach (PlaylistItem.PlaylistItemData itemRow in itemRows)
                                {
                                    // Unlike a playlist, an item whose category has no container
                                    // is dropped rather than added with a null id.
                                    if (containerIds.TryGetValue(itemRow.Category, out containerId))
                                    {
                                        PlaylistItem item = new PlaylistItem(playlist, containerId, itemRow);
                                        playlist.IT.ListAdd(item);
                                        item.YQ();
                                    }
                                }
                                // YQ runs on each new item inside the loop and then on the
                                // playlist itself.
                                playlist.YQ();
                            }
                        }
                    }
                }
                int version = base.GZ();
                // Reached only when the database read completes without throwing.
                syncState = RJK.Synchronized;
                return true;
            }
            finally
            {
                device.abr();
            }
        }

        public MMK LB(BKK callback, object state)
        {
            return LB(callback, null, state);
        }

        /// <summary>
        /// Calls device.AN, passes the upload task (built without a callback) to device.GZ.I, and
        /// returns what device.DN gives for the caller's callback and state.
        /// </summary>
        public MMK LB(BKK callback, DKK progress, object state)
        {
            device.AN();
            device.GZ.I(CreateUploadTask(null, progress, state));
            return device.DN(callback, state);
        }

        /// <summary>
        /// Puts into one GNK a sync task for every playlist that GetChanges returns, each carrying
        /// the tasks of its own changed items. With no changes, nothing is added to the GNK.
        /// </summary>
        internal RLK CreateUploadTask(BKK callback, DKK progress, object state)
        {
            GNK task = new GNK(callback, null, null, state);
            foreach (Playlist playlist in base.GetChanges())
            {
                task.UF(playlist.CreateSyncTask(progress, state));
            }
            return task;
        }

        public GNH JB(object owner, string title)
        {
            return JB(owner, HNH.Standard, title);
        }

        /// <summary>
        /// The owner, converted by KSF.I, becomes the new playlist's container id. The constructor
        /// sets Pending, so Download keeps this playlist until OnAdded clears the flag.
        /// </summary>
        public GNH JB(object owner, HNH kind, string title)
        {
            Playlist playlist = new Playlist(device, KSF.I(owner), kind, title);
            Add(playlist);
            return playlist;
        }

        /// <summary>
        /// Scans every item of every playlist for a media id equal to media's WC and a container id
        /// equal to container's WC. Each match whose BU is not already Changed gets WT and then a
        /// new sync task passed to device.GZ.I.
        /// </summary>
        internal void GZ(BOH media, DOH container)
        {
            foreach (GNH playlist in this)
            {
                foreach (object entry in (IEnumerable)playlist.IT)
                {
                    PlaylistItem item = LSF.I(entry);
                    // The casts to DNH throw InvalidCastException if media or container does not
                    // implement DNH.
                    if (object.Equals(item.OJ, ((DNH)media).WC))
                    {
                        if (object.Equals(item.CS, ((DNH)container).WC))
                        {
                            if (item.BU != YVD.Changed)
                            {
                                item.WT();
                                device.GZ.I(item.CreateSyncTask(null, DOF.I));
                            }
                        }
                    }
                }
            }
        }

        GNH INH.UD(object key)
        {
            return UD(KSF.I(key));
        }

        /// <summary>
        /// Linear search that returns the first playlist whose PersistentId matches under SPF.I, or
        /// null when none does.
        /// </summary>
        public GNH UD(string persistentId)
        {
            foreach (GNH entry in this)
            {
                Playlist playlist = JSF.I(entry);
                if (SPF.I(playlist.PersistentId, persistentId))
                {
                    return playlist;
                }
            }
            return null;
        }

        /// <summary>
        /// Always BeginDownload for this collection, whereas SyncProviderBase.OB is BeginUpload.
        /// </summary>
        public VJK OB
        {
            get
            {
                return VJK.BeginDownload;
            }
        }

        public RJK SyncState
        {
            get
            {
                return syncState;
            }
        }

        public SJK PB
        {
            get
            {
                return SJK.LibraryFrames;
            }
        }

        /// <summary>
        /// This and the INH members below forward straight to the base list, with no checks of
        /// their own.
        /// </summary>
        bool INH.TL(GNH item)
        {
            return base.Contains(item);
        }

        void INH.Clear()
        {
            base.Clear();
        }

        bool INH.UL(GNH item)
        {
            return base.Remove(item);
        }

        void INH.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        GNH INH.this[int index]
        {
            get
            {
                return base[index];
            }
        }

        int QJK.SyncVersion
        {
            get
            {
                return base.HZ;
            }
        }
    }

    /// <summary>
    /// A device playlist whose fields live in the PlaylistData record AQ. A set of DJH flags
    /// decides which upload operations it allows and whether it is still Pending.
    /// </summary>
    internal class Playlist : VVD<Playlist.PlaylistData>, GNH, NJH, FNH, DNH, XVD, YJK
    {
        private PKF device;
        private PlaylistItemCollection items;
        private DJH flags;

        /// <summary>
        /// Built from a device row. Built-in kinds from Library to VoiceMemos get UploadMask.
        /// Standard, Smart, Folder and Genius also gain the save-target, protected, remove and
        /// native-upload masks, and any other kind gets None. For example, a Smart row carries
        /// RemoveMask and NativeUploadMask, so its removal and renaming go to the device once it is
        /// not Pending.
        /// </summary>
        public Playlist(PKF device, string containerId, PlaylistData data) : base(data)
        {
            this.device = device;
            items = new PlaylistItemCollection(this);
            AQ.ContainerId = containerId;
            DJH previousFlags = flags;
            HNH kind = data.Kind;
            switch (kind)
            {
                case HNH.Library:
                case HNH.Music:
                case HNH.Movies:
                case HNH.TVShows:
                case HNH.Podcasts:
                case HNH.Audiobooks:
                case HNH.MusicVideos:
                case HNH.HomeVideos:
                case HNH.Purchased:
                case HNH.ITunesU:
                case HNH.VoiceMemos:
                    flags = DJH.UploadMask;
                    break;

                case HNH.Standard:
                case HNH.Smart:
                case HNH.Folder:
                case HNH.Genius:
                    flags |= DJH.UploadMask | DJH.SaveTargetMask | DJH.ProtectedMask | DJH.RemoveMask | DJH.NativeUploadMask;
                    break;

                default:
                    flags = DJH.None;
                    break;
            }
            if ((previousFlags & DJH.Pending) == DJH.Pending)
            {
                flags |= DJH.Pending;
            }
        }

        /// <summary>
        /// Creates a local playlist: the Id comes from device.GZ and the PersistentId from
        /// device.abp, and Pending is set along with all the upload masks. Pending lasts until
        /// OnAdded runs for the add operation, whatever that operation's outcome.
        /// </summary>
        public Playlist(PKF device, string containerId, HNH kind, string title)
        {
            this.device = device;
            AQ.Id = device.GZ();
            flags |= (DJH.UploadMask | DJH.SaveTargetMask | DJH.Pending | DJH.ProtectedMask | DJH.RemoveMask | DJH.NativeUploadMask);
            AQ.ContainerId = containerId;
            AQ.PersistentId = device.abp();
            AQ.Title = title;
            AQ.Kind = kind;
            items = new PlaylistItemCollection(this);
        }

        private void ClearPending()
        {
            flags &= ~DJH.Pending;
        }

        /// <summary>
        /// Builds the sync task, passes it to device.GZ, and returns that same task.
        /// </summary>
        public MMK LB(DKK progress, object state)
        {
            RLK task = CreateSyncTask(progress, state);
            device.GZ(task);
            return task;
        }

        /// <summary>
        /// Picks the playlist's own operation from BU. New gets a PrimaryContent operation. Changed
        /// gets NameChanged only with NativeUploadMask set and Pending clear. Removed follows the
        /// rule below, and Identical gets none. Tasks for the changed items are then added in every
        /// case.
        /// </summary>
        internal RLK CreateSyncTask(DKK progress, object state)
        {
            GNK task = new GNK(null, null, null, state);
            switch (base.BU)
            {
                case YVD.New:
                    // OnAdded is the callback, and it clears Pending.
                    task.UF(CreateOperation(progress, state, FKK.PrimaryContent, new BKK(OnAdded)));
                    break;

                case YVD.Changed:
                    if ((XC & DJH.NativeUploadMask) == DJH.NativeUploadMask)
                    {
                        if ((flags & DJH.Pending) != DJH.Pending)
                        {
                            task.UF(CreateOperation(progress, state, FKK.NameChanged, WQF.I));
                        }
                        else
                        {
                            // No operation is queued, so the Completed report is made here, on the
                            // calling thread, and only when progress is not null.
                            YQ();
                            if (progress != null)
                            {
                                progress(this, new EKK(state, this, AKK.Completed, 0, string.Empty, FKK.NameChanged));
                            }
                        }
                    }
                    break;

                case YVD.Removed:
                    // Removal needs RemoveMask and no Pending flag. A Pending playlist is accepted
                    // with YQ and reported as Completed with no device operation.
                    if ((XC & DJH.RemoveMask) == DJH.RemoveMask && (flags & DJH.Pending) != DJH.Pending)
                    {
                        task.UF(CreateOperation(progress, state, FKK.Removed, WQF.I));
                    }
                    else if ((flags & DJH.Pending) == DJH.Pending)
                    {
                        YQ();
                        if (progress != null)
                        {
                            progress(this, new EKK(state, this, AKK.Completed, 0, string.Empty, FKK.Removed));
                        }
                    }
                    break;
            }
            // Items are added even when the playlist has no operation: an Identical playlist with
            // one changed item yields a GNK holding just that item's task.
            foreach (PlaylistItem item in IT.GetChanges())
            {
                task.UF(item.CreateSyncTask(progress, state));
            }
            return task;
        }

        /// <summary>
        /// Each playlist operation is an IMF keyed by PersistentId, with RunOperation as its work
        /// step and the given callback on completion.
        /// </summary>
        private HWD CreateOperation(DKK progress, object state, FKK kind, BKK callback)
        {
            HWD operation = new IMF((object)PersistentId, this, new DLK(RunOperation), callback, state, progress, kind);
            return operation;
        }

        private bool RunOperation(RLK task, object state)
        {
            return true;
        }

        /// <summary>
        /// Pending is cleared before the status check, so even a failed add lets later Changed or
        /// Removed states reach the device. On success, a playlist without an artwork key takes its
        /// first item's media id: an empty HZ with IT[0].OJ of "m1" leaves HZ as "m1".
        /// </summary>
        private void OnAdded(object sender, CKK args)
        {
            ClearPending();
            if (args.IB == AKK.Completed)
            {
                if (string.IsNullOrEmpty(HZ))
                {
                    if (IT.Count > 0)
                    {
                        HZ = IT[0].OJ;
                    }
                }
                YQ();
            }
        }

        /// <summary>
        /// Finds the media named by HZ through Device.UD and hands it the request. With no match it
        /// returns a GMK built with false and the caller's callback and state.
        /// </summary>
        public MMK YB(VYJ format, Size size, BKK callback, object state)
        {
            VKF media = Device.UD(HZ);
            if (media != null)
            {
                return media.YB(format, size, callback, state);
            }
            return new GMK(false, callback, state);
        }

        object DNH.WC
        {
            get
            {
                return AQ.PersistentId;
            }
        }

        public int Id
        {
            get
            {
                return AQ.Id;
            }
        }

        public string PersistentId
        {
            get
            {
                return AQ.PersistentId;
            }
        }

        object GNH.IR
        {
            get
            {
                return AQ.ContainerId;
            }
        }

        public string IR
        {
            get
            {
                return AQ.ContainerId;
            }
        }

        /// <summary>
        /// The setter converts the value with KSF.I before storing it as the artwork key.
        /// </summary>
        object GNH.KR
        {
            get
            {
                return HZ;
            }
            set
            {
                HZ = KSF.I(value);
            }
        }

        public string HZ
        {
            get
            {
                return AQ.ArtworkKey;
            }
            set
            {
                AQ.ArtworkKey = value;
            }
        }

        public string Title
        {
            get
            {
                return AQ.Title;
            }
            set
            {
                AQ.Title = value;
            }
        }

        public QJH Category
        {
            get
            {
                return AQ.Category;
            }
        }

        public HNH JR
        {
            get
            {
                return AQ.Kind;
            }
        }

        JNH GNH.IT
        {
            get
            {
                return items;
            }
        }

        public PlaylistItemCollection IT
        {
            get
            {
                return items;
            }
        }

        /// <summary>
        /// No setter. Only the constructors and ClearPending, which OnAdded calls, change the
        /// flags.
        /// </summary>
        public DJH XC
        {
            get
            {
                return flags;
            }
        }

        public PKF Device
        {
            get
            {
                return device;
            }
        }

        /// <summary>
        /// Device record: Download compares Status with ZKF.Z, and Category selects the container
        /// id.
        /// </summary>
        public class PlaylistData : WVD
        {
            public int Id;
            public string PersistentId;
            public string ContainerId;
            public string Title;
            public HNH Kind;
            public string ArtworkKey;
            public ZKF Status;
            public QJH Category;
        }
    }

    /// <summary>
    /// The items of one playlist. Adding, removing or resetting items calls XT on the owning
    /// playlist.
    /// </summary>
    internal class PlaylistItemCollection : DataItemList<PlaylistItem, KNH>, JNH, System.Collections.ICollection, System.Collections.IEnumerable
    {
        private Playlist playlist;

        internal PlaylistItemCollection(Playlist playlist)
        {
            this.playlist = playlist;
        }

        /// <summary>
        /// base.RJ runs first. Only a playlist that is Identical gets XT, so one already New,
        /// Changed or Removed keeps its state.
        /// </summary>
        protected override void RJ(DWD change)
        {
            base.RJ(change);
            ZVD action = change.I;
            if (action == ZVD.Added || action == ZVD.Removed || action == ZVD.Reset)
            {
                if (playlist.BU == YVD.Identical)
                {
                    playlist.XT();
                }
            }
        }

        KNH JNH.JB(object containerId, object mediaId)
        {
            return JB(KSF.I(containerId), KSF.I(mediaId));
        }

        /// <summary>
        /// Creates a pending item with order 0 and a fresh GUID-based id, then adds it through Add.
        /// </summary>
        public PlaylistItem JB(string containerId, string mediaId)
        {
            PlaylistItem item = new PlaylistItem(playlist, containerId, mediaId, true);
            Add(item);
            return item;
        }

        KNH JNH.TJ(object id)
        {
            return TJ(KSF.I(id));
        }

        /// <summary>
        /// Returns the first item whose id matches under SPF.I, or null.
        /// </summary>
        public KNH TJ(string id)
        {
            foreach (KNH entry in this)
            {
                PlaylistItem item = LSF.I(entry);
                if (SPF.I(item.WC, id))
                {
                    return item;
                }
            }
            return null;
        }

        bool JNH.UJ(object id)
        {
            return UJ(KSF.I(id));
        }

        /// <summary>
        /// Scans from the end, so with duplicate ids only the last match is removed. Returns false
        /// when nothing matches.
        /// </summary>
        public bool UJ(string id)
        {
            for (int index = base.Count - 1; index >= 0; index--)
            {
                PlaylistItem item = this[index];
                if (SPF.I(item.WC, id))
                {
                    base.RemoveAt(index);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// IndexerName gives this indexer, which hides the base one through new, the property name
        /// VL. The getter converts each entry with LSF.I.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("VL")]
        public new PlaylistItem this[int index]
        {
            get
            {
                return LSF.I(base[index]);
            }
            set
            {
                base[index] = value;
            }
        }

        bool JNH.TL(KNH item)
        {
            return base.Contains(item);
        }

        void JNH.Clear()
        {
            base.Clear();
        }

        bool JNH.UL(KNH item)
        {
            return base.Remove(item);
        }

        void JNH.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        KNH JNH.this[int index]
        {
            get
            {
                return base[index];
            }
        }
    }

    /// <summary>
    /// One entry of a playlist, pointing at a media id within a container. Pending items skip their
    /// Changed and Removed device operations.
    /// </summary>
    internal class PlaylistItem : VVD<PlaylistItem.PlaylistItemData>, KNH, DNH, XVD, YJK
    {
        private Playlist playlist;
        private OJH folder;
        private YIH media;
        /// <summary>
        /// True only for items made by the local constructors with pending set, until OnAdded
        /// clears it.
        /// </summary>
        private bool pending;

        /// <summary>
        /// Built from a device row. pending stays false, so every later change is sent to the
        /// device.
        /// </summary>
        public PlaylistItem(Playlist playlist, string containerId, PlaylistItemData data) : base(data)
        {
            this.playlist = playlist;
            AQ.ContainerId = containerId;
        }

        public PlaylistItem(Playlist playlist, string containerId, string mediaId, int order, bool pending)
        {
            this.playlist = playlist;
            this.pending = pending;
            // The id comes from a new GUID passed through ZSK.I.
            AQ.Id = ZSK.I(Guid.NewGuid());
            AQ.ContainerId = containerId;
            AQ.MediaId = mediaId;
            AQ.Order = order;
        }

        public PlaylistItem(Playlist playlist, string containerId, string mediaId, bool pending) : this(playlist, containerId, mediaId, 0, pending)
        {
        }

        private void ClearPending()
        {
            pending = false;
        }

        public MMK LB(DKK progress, object state)
        {
            RLK task = CreateSyncTask(progress, state);
            playlist.Device.GZ(task);
            return task;
        }

        /// <summary>
        /// Returns VQF.I when nothing applies: for Identical items and for removed items still
        /// pending. A pending Changed item instead gets YQ and an immediate Completed report.
        /// </summary>
        internal RLK CreateSyncTask(DKK progress, object state)
        {
            HWD operation = VQF.I;
            switch (base.BU)
            {
                case YVD.New:
                    operation = CreateOperation(progress, state, FKK.PrimaryContent, new BKK(OnAdded));
                    break;

                case YVD.Changed:
                    if (!pending)
                    {
                        operation = CreateOperation(progress, state, FKK.NameChanged, new BKK(OnChanged));
                    }
                    else
                    {
                        YQ();
                        if (progress != null)
                        {
                            progress(this, new EKK(state, this, AKK.Completed, 0, string.Empty, FKK.NameChanged));
                        }
                    }
                    break;

                case YVD.Removed:
                    // A pending removed item gets no operation and no progress report, unlike the
                    // Changed case above.
                    if (!pending)
                    {
                        operation = CreateOperation(progress, state, FKK.Removed, new BKK(OnRemoved));
                    }
                    break;
            }
            return operation;
        }

        /// <summary>
        /// Document items of a playlist with ProtectedMask go through a KFF on the media file
        /// instead of an IMF. The file comes from OSF.I(Media), or else from the device by media
        /// id, and with no file the IMF path is used. In the KFF path, OnChanged combined with
        /// progress is the only handler passed. Delegate + with a null progress yields OnChanged
        /// alone.
        /// </summary>
        private HWD CreateOperation(DKK progress, object state, FKK kind, BKK callback)
        {
            VKF file;
            if (TK == QJH.Document)
            {
                if ((playlist.XC & DJH.ProtectedMask) == DJH.ProtectedMask)
                {
                    file = OSF.I(Media);
                    if (file == null)
                    {
                        file = playlist.Device.UD(OJ);
                    }
                    if (file != null)
                    {
                        return new KFF(file, PSF.I(new DKK(OnChanged) + progress), state);
                    }
                }
            }
            HWD operation = new IMF((object)WC, this, new DLK(RunOperation), callback, state, progress, kind);
            return operation;
        }

        private bool RunOperation(RLK task, object state)
        {
            return true;
        }

        /// <summary>
        /// Pending is cleared whatever the outcome; YQ runs only on Completed.
        /// </summary>
        private void OnAdded(object sender, CKK args)
        {
            ClearPending();
            if (args.IB == AKK.Completed)
            {
                YQ();
            }
        }

        /// <summary>
        /// Also used as a progress handler in the KFF path of CreateOperation.
        /// </summary>
        private void OnChanged(object sender, CKK args)
        {
            if (args.IB == AKK.Completed)
            {
                YQ();
            }
        }

        private void OnRemoved(object sender, CKK args)
        {
            if (args.IB == AKK.Completed)
            {
                YQ();
            }
        }

        public string WC
        {
            get
            {
                return AQ.Id;
            }
        }

        public string OJ
        {
            get
            {
                return AQ.MediaId;
            }
        }

        object DNH.WC
        {
            get
            {
                return AQ.Id;
            }
        }

        object KNH.CS
        {
            get
            {
                return AQ.ContainerId;
            }
        }

        public string CS
        {
            get
            {
                return AQ.ContainerId;
            }
        }

        object KNH.OJ
        {
            get
            {
                return AQ.MediaId;
            }
        }

        public QJH TK
        {
            get
            {
                return AQ.Category;
            }
        }

        public int Order
        {
            get
            {
                return AQ.Order;
            }
            set
            {
                AQ.Order = value;
            }
        }

        public YIH Media
        {
            get
            {
                return media;
            }
            set
            {
                media = value;
            }
        }

        public OJH Folder
        {
            get
            {
                return folder;
            }
            set
            {
                folder = value;
            }
        }

        public class PlaylistItemData : WVD
        {
            public string Id;
            public string MediaId;
            public string ContainerId;
            public int Order;
            public QJH Category;
        }
    }

    /// <summary>
    /// Base for sync providers built on the IHF queue from context.PC; its public methods forward
    /// to that queue, and subclasses supply EX.
    /// </summary>
    internal abstract class SyncProviderBase : XJK, IDisposable
    {
        protected CNF context;
        protected IHF queue;
        protected RJK syncState;
        protected long sequence;

        public SyncProviderBase(CNF context)
        {
            this.context = context;
            queue = context.PC;
        }

        /// <summary>
        /// Both the finalizer and Dispose reach ZP, which calls queue.aat. Dispose also calls
        /// GC.SuppressFinalize, so a disposed object is not finalized afterwards.
        /// </summary>
        ~SyncProviderBase()
        {
            ZP(false);
        }

        public void Dispose()
        {
            ZP(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void ZP(bool disposing)
        {
            queue.aat();
        }

        public void GZ()
        {
            queue.Z();
        }

        public void HZ()
        {
            queue.AB();
        }

        public bool AN()
        {
            return queue.I();
        }

        public void BN()
        {
            queue.aat();
        }

        /// <summary>
        /// DN, HZ(RLK) and DN(callback, state) set queue.I to this provider before each call;
        /// GZ(RLK) does not.
        /// </summary>
        public MMK DN()
        {
            queue.I = this;
            return queue.aau();
        }

        internal void GZ(RLK task)
        {
            queue.I(task);
        }

        internal void HZ(RLK task)
        {
            queue.I = this;
            queue.Z(task);
        }

        public MMK DN(BKK callback, object state)
        {
            queue.I = this;
            return queue.I(callback, state);
        }

        /// <summary>
        /// FX and GX return null unless a subclass overrides them.
        /// </summary>
        public virtual System.Collections.IEnumerable FX()
        {
            return null;
        }

        public abstract JEF EX(long id);

        /// <summary>
        /// Increments first and returns the new value, so the first call on a fresh provider
        /// returns 1 and the next returns 2.
        /// </summary>
        public long aaq()
        {
            return sequence = sequence + 1L;
        }

        public CNF Context
        {
            get
            {
                return context;
            }
        }

        public virtual ZLF GX
        {
            get
            {
                return null;
            }
        }

        public bool IsBusy
        {
            get
            {
                return queue.I.I;
            }
        }

        /// <summary>
        /// 20 unless a subclass overrides it.
        /// </summary>
        public virtual int ZM
        {
            get
            {
                return 20;
            }
        }

        /// <summary>
        /// syncState is protected and never assigned in this class; subclasses set it.
        /// </summary>
        public RJK SyncState
        {
            get
            {
                return syncState;
            }
        }

        public VJK OB
        {
            get
            {
                return VJK.BeginUpload;
            }
        }

        public JJH IB
        {
            get
            {
                return JJH.High;
            }
        }
    }
}
