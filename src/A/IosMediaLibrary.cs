/*
 * Keeps a device's media library, meaning its playlists, albums, a sync state and capability
 * flags, and hands loading, clearing and syncing work to the task queue in taskQueue.
 * StartOperation either reuses an already loaded state, starts LoadLibrary or starts ClearLibrary.
 * LoadLibraryTask refreshes one capability bit, runs a load task and then a build task on the
 * load's result. SyncChanges opens the queue, queues each playlist's sync task and only then calls
 * SyncAll. ClearLibrary's completion passes through OnSyncCompleted, which either accepts all
 * pending changes and sets EIN.YK, or sets EIN.JK.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using ZALRELIN.Device;

namespace A
{
    internal class IosMediaLibrary : XAP, LRN, IDisposable, PJP, DRN, CIN, HIN, FIN, PNP, XNP
    {
        /// <summary>
        /// Filled once by the static constructor and shared by every instance; SupportedTypes hands
        /// out this same array, so writing into it changes it for all instances.
        /// </summary>
        private static readonly string[] supportedTypes = new string[12];
        /// <summary>
        /// Held per instance; LoadLibraryTask toggles KIN.Z for this library on each load.
        /// </summary>
        private KIN capabilities = KIN.I | KIN.Z;
        /// <summary>
        /// Source of the device data read by LoadLibraryTask, FindArtworkFormat, the format getters
        /// and SyncState.
        /// </summary>
        private OJV device;

        private PlaylistCollection playlists;

        private TPV albums;

        /// <summary>
        /// LoadLibrary sets EIN.Z, OnSyncCompleted sets EIN.YK on success, and a failed load or
        /// failed completion sets EIN.JK; StartOperation skips reloading while this is EIN.YK.
        /// </summary>
        private EIN syncState = EIN.zK;

        private GRV helper;

        private JAN taskQueue;

        /// <summary>
        /// Filled lazily by ArtworkFormats, and fetched again on every read while it is still null.
        /// </summary>
        private LMV[] artworkFormats;

        private LMV[] thumbnailFormats;

        /// <summary>
        /// Monitor lock taken by Lock and released by Unlock and exposed as SyncRoot; no method in
        /// this class takes it itself.
        /// </summary>
        private object syncRoot = new object();

        /// <summary>
        /// Starts at 1 and NewItemId pre-increments it, so with no reservations the first new item
        /// id is 2.
        /// </summary>
        private int lastItemId = 1;

        private int lastListId = 1;

        internal int taskFlags = 4095;

        /// <summary>
        /// Sets all twelve slots of supportedTypes before any instance can read them.
        /// </summary>
        static IosMediaLibrary()
        {
            supportedTypes[0] = "210|218|217|212|210|211|198|213|156|236|224|241|223|157|162|157|247|236|158|157|241|156|246|247|156|12|21|9|24|21";
            supportedTypes[1] = "210|218|215|198|213|156|230|241|230|157|162|157|247|236|158|157|241|156|246|247|156|21|29|17|32|29";
            supportedTypes[2] = "210|218|215|198|213|156|241|224|236|227|241|158|157|241|156|246|247|156|25|17|9|17|20|17";
            supportedTypes[3] = "210|218|200|212|157|213|236|218|231|156|10|9|31|11|156";
            supportedTypes[4] = "210|218|218|198|156|211|247|230|224|156|162|157|247|236|158|157|241|156|246|247|156|12|21|9|22|21";
            supportedTypes[5] = "210|218|217|212|210|211|198|213|156|230|241|230|157|162|157|247|236|158|157|241|156|246|247|156|15|24|12|25|24";
            supportedTypes[6] = "210|218|200|212|157|247|230|224|156|162|157|247|236|158|157|241|156|246|247|156|22|31|19|29|31";
            supportedTypes[7] = "210|218|217|212|210|211|198|213|156|224|247|236|227|156|162|157|247|236|158|157|241|156|246|247|156|25|17|9|17|20|17";
            supportedTypes[8] = "210|218|217|212|210|211|198|213|156|157|213|212|156|240|241|241|227|162|157|247|230|230";
            supportedTypes[9] = "210|218|217|212|210|211|198|213|156|157|213|212|156|224|241|211|212|162|157|247|230|230";
            supportedTypes[10] = "210|218|217|212|210|211|198|213|156|157|213|212|156|230|225|225|236|241|243|224|247|241|162|157|247|230|230";
            supportedTypes[11] = "210|218|217|212|210|211|198|213|156|157|213|212|156|247|246|224|241|241|210|236|162|157|247|230|230";
        }

        /// <summary>
        /// Passes false, so the finalizer leaves the task queue alone; other managed objects may
        /// already be finalized at that point.
        /// </summary>
        ~IosMediaLibrary()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            // Dispose(true) has already released the queue, so the finalizer is suppressed and
            // won't run later.
            GC.SuppressFinalize(this);
        }
        protected void Dispose(bool disposing)
        {
            // Only an explicit Dispose reaches the queue; the finalizer path does nothing.
            if (disposing)
            {
                this.taskQueue.Dispose();
            }
        }
        /// <summary>
        /// Always -1; this library reports no battery level.
        /// </summary>
        public int BatteryLevel { get { return -1; } }

        public bool Open()
        {
            // SyncChanges calls this before it queues anything; the return value is always true.
            this.taskQueue.Open();
            return true;
        }
        public void Close()
        {
            this.taskQueue.Close();
        }

        public XJN SyncAll()
        {
            return this.SyncAll((ZALRELIN.Device.SyncCompletedHandler)null, null);
        }

        public XJN SyncAll(ZALRELIN.Device.SyncCompletedHandler handler, object userObj)
        {
            // The task returned comes from the queue; SyncChanges calls this only after every
            // playlist task is queued, so the order matters.
            return this.taskQueue.I(handler, userObj);
        }

        internal void AddTask(YMN task)
        {
            // Playlist.Sync uses this to queue a single playlist's task.
            this.taskQueue.Z(task);
        }

        public XJN LoadLibrary(ZALRELIN.Device.SyncCompletedHandler handler, object userObj)
        {
            YMN task = this.CreateLoadTask(handler, userObj);
            // The state changes before PL is called on the task, so anything run from PL already
            // sees EIN.Z.
            this.syncState = EIN.Z;
            task.PL();
            return task;
        }
        private YMN CreateLoadTask(ZALRELIN.Device.SyncCompletedHandler handler, object userObj)
        {
            // Wraps LoadLibraryTask in an OMN delegate; the state argument is null.
            YMN retTask = new YMN(new OMN(this.LoadLibraryTask), null, handler, userObj);
            return retTask;
        }
        /// <summary>
        /// Refreshes the KIN.Z capability from the device before loading. A failed load logs
        /// an error, marks the state EIN.JK and returns false without building albums.
        /// </summary>
        private bool LoadLibraryTask(YMN retTask, object state)
        {
            // Example: starting from KIN.I | KIN.Z with BL false leaves KIN.I alone; with BL true
            // both bits are set again.
            if (!this.device.ZW.I.BL)
            {
                capabilities = capabilities & ~KIN.Z;
            }
            else
            {
                capabilities = capabilities | KIN.Z;
            }

            retTask.YV = 3;
            retTask.BB(this.taskQueue.DL(null, null));

            JOV loadTask = new JOV(this, true, null, null);
            bool result;
            // The load result is only built when NB reports success for the load task.
            if (retTask.NB(loadTask))
            {
                retTask.CV();
                // The using block disposes the load result after the build task has run on it, so
                // AOV has to finish with it inside NB.
                using (LRV synResult = loadTask.YV)
                {
                    AOV buildTask = new AOV(this, synResult);
                    result = retTask.NB(buildTask);
                }
            }
            else
            {
                JKN.I(BTV.I(this.device.AW.DisplayName, DAV.I(126169)), MKN.Z);
                
                this.syncState = EIN.JK;
                
                ((PKQ)this.playlists).JU();
                
                return false;
            }
            // This is the build task's result, so a load that succeeds but builds badly still
            // returns false.
            return result;
        }
        public XJN Sync(ZALRELIN.Device.SyncCompletedHandler handler, object userObj)
        {
            // Passes no per-item handler; both overloads end in SyncChanges.
            return this.Sync(handler, null, userObj);
        }
        public XJN Sync(ZALRELIN.Device.SyncCompletedHandler handler, ZALRELIN.Device.SyncItemCompletedHandler syncItemCompletedHandler, object userObj)
        {
            XJN retTask = this.SyncChanges(handler, syncItemCompletedHandler, userObj);
            return retTask;
        }
        public XJN SyncChanges(ZALRELIN.Device.SyncCompletedHandler handler, ZALRELIN.Device.SyncItemCompletedHandler syncItemCompletedHandler, object userObj)
        {
            // Opens the queue first, so the playlist tasks below are queued on an opened queue.
            this.Open();
            
            // An empty collection queues nothing, and SyncAll then runs with only the overall
            // handler.
            foreach (Playlist playlist in this.playlists)
            {
                this.taskQueue.I(playlist.CreateSyncTask(syncItemCompletedHandler, userObj));
            }
            return this.SyncAll(handler, userObj);
        }

        /// <summary>
        /// Gathers queued video (ROV) and audio (RMV) tasks. With both present, the video task is
        /// started with PL first, audio gets weight 0.9 and video is added with retTask.EV; audio
        /// alone gets weight 1; video alone runs through NB with weight 1; with neither, the result
        /// stays true. Example: 2 video and 3 audio tasks give audio a 0.9 weight.
        /// </summary>
        private bool SyncMediaTask(YMN retTask, object state)
        {
            bool result = true;

            MOV mediaTask = null;

            ROV[] videoTasks = this.taskQueue.I<ROV>();
            if (videoTasks.Length > 0)
            {
                mediaTask = new MOV(this.device, videoTasks, null, null);
            }

            RMV[] audioTasks = this.taskQueue.I<RMV>();
            if (audioTasks.Length > 0)
            {
                double fullWeight = 1;
                if (mediaTask != null)
                {
                    fullWeight = 0.9;
                    mediaTask.PL();
                }
                YRV audioTask = new YRV(this.device.ZW, audioTasks, this, null, null);
                result = retTask.BB(audioTask, fullWeight);

                if (mediaTask != null)
                {
                    // &= means a failure in either the audio or the video part makes the result
                    // false.
                    result &= retTask.BB(mediaTask, retTask.EV);
                }
            }
            else if (mediaTask != null)
            {
                result = retTask.NB(mediaTask, 1);
            }
            return result;
        }

        private bool PrepareTask(YMN retTask, object state)
        {
            // Always succeeds and ignores its state.
            return true;
        }

        public XJN ClearLibrary(ZALRELIN.Device.SyncCompletedHandler handler, object userObj)
        {
            // Delegate.Combine puts OnSyncCompleted first, so the library updates its own state
            // before the caller's handler runs; with a null handler only OnSyncCompleted is left.
            YMN retTask = new YMN(new OMN(this.ClearLibraryTask), null, (ZALRELIN.Device.SyncCompletedHandler)Delegate.Combine(new ZALRELIN.Device.SyncCompletedHandler(this.OnSyncCompleted), handler), 
                userObj);

            retTask.PL();
            return retTask;
        }
        /// <summary>
        /// Only HNP.Z items and albums are touched. FG is called on each item of every HNP.Z
        /// playlist, and on HNP.Z albums whose JU is set FG is called or IG is cleared as their GL
        /// bits say. Then an audio task with an empty RMV array runs, and its result is returned.
        /// </summary>
        private bool ClearLibraryTask(YMN retTask, object state)
        {
            foreach (Playlist playlist in this.playlists)
            {
                HNP category = playlist.Category;
                if (category != HNP.Z)
                {
                    continue;
                }
                foreach (CIV item in playlist.Items)
                {
                    item.FG();
                }
            }

            foreach (ZPV album in this.albums)
            {
                
                if (album.Category == HNP.Z)
                {
                    if (((XKQ<ZPV.HPV>)album).JU)
                    {
                        if ((album.GL & BNP.I) == BNP.I)
                        {
                            album.FG();
                        }
                        if ((album.GL & BNP.YK) == BNP.YK)
                        {
                            album.IG.Clear();
                        }
                    }
                }
            }

            YRV audioTask = new YRV(this.device.ZW, new RMV[0], this, null, null);
            audioTask.PL();
            return retTask.BB(audioTask);
        }
        private void OnSyncCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
        {
            // On PRN.Z, changes are accepted in order: the playlist list, each playlist's items,
            // the album list, then each album's contents. Any other result only sets EIN.JK, so
            // pending changes stay for a later sync.
            if (e.Result == PRN.Z)
            {
                this.playlists.AcceptChanges();
                
                foreach (Playlist playlist in this.playlists)
                {
                    playlist.Items.AcceptChanges();
                }

                this.albums.AcceptChanges();
                
                foreach (ZPV album in this.albums)
                {
                    album.IG.AcceptChanges();
                }
                
                // Reads MasterPlaylist, which creates and adds an HNP.Z playlist if none exists;
                // that addition comes after the AcceptChanges calls above.
                this.playlists.EnsurePlaylists();

                this.syncState = EIN.YK;
            }
            else
            {
                this.syncState = EIN.JK;
            }
        }
        public XJN StartOperation(SJP operation, ZALRELIN.Device.SyncCompletedHandler handler, object userObj)
        {
            switch (operation)
            {
                case SJP.Z:
                case SJP.DL:
                    // SJP.Z and SJP.DL both load, but once the state is EIN.YK a VJN built with
                    // true is returned and nothing reloads.
                    if (this.syncState == EIN.YK)
                    {
                        return new VJN(true, handler, userObj);
                    }
                    return this.LoadLibrary(handler, userObj);
                case SJP.LL:
                    return this.ClearLibrary(handler, userObj);
                default:
                    // Any other operation throws, with "resultItem" as the parameter name.
                    throw new ArgumentOutOfRangeException("resultItem");
            }
        }
        public XJN StopOperation(SJP operation, ZALRELIN.Device.SyncCompletedHandler handler, object userObj)
        {
            // Returns null for every operation, so callers must allow for a null task.
            return null;
        }
        public void ReserveItemId(int id)
        {
            // Only raises the counter. Example: from 1, ReserveItemId(10) makes NewItemId return
            // 11; ReserveItemId(5) after that changes nothing, and the next id is 12.
            if (id > this.lastItemId)
            {
                this.lastItemId = id;
            }
        }
        public int NewItemId()
        {
            return ++this.lastItemId;
        }
        public void ReserveListId(int id)
        {
            // Same rule as ReserveItemId, applied to playlist ids.
            if (id > this.lastListId)
            {
                this.lastListId = id;
            }
        }
        public int NewListId()
        {
            return ++this.lastListId;
        }
        public string NewGuidString()
        {
            // MasterPlaylist uses this as the persistent id of a master playlist it creates.
            return Guid.NewGuid().ToString();
        }
        internal CIV FindItem(int id)
        {
            // Searches every item in every playlist in collection order and returns the first
            // match; the cost grows with the total item count, and null means no match.
            foreach (Playlist playlist in this.playlists)
            {
                foreach (CIV item in playlist.Items)
                {
                    if (item.JU == id)
                    {
                        return item;
                    }
                }
            }
            return null;
        }
        internal CIV FindItem(string path)
        {
            foreach (Playlist playlist in this.playlists)
            {
                foreach (CIV item in playlist.Items)
                {
                    if (item.JU == path)
                    {
                        return item;
                    }
                }
            }
            return null;
        }
        public LMV FindArtworkFormat(Size size)
        {
            // Goes through ArtworkFormats, so the first call may fetch the format list.
            return this.FindArtworkFormat(size, this.ArtworkFormats);
        }
        private LMV FindArtworkFormat(Size size, ICollection formats)
        {
            int bestDiff = int.MaxValue;
            int area = size.Width * size.Height;
            LMV best = null;

            if (formats == null)
            {
                return null;
            }

            RVL deviceInfo = this.device.ZW.I;
            foreach (LMV format in formats)
            {
                int diff = Math.Abs((format.uo + format.uq.BL) * (format.up + format.uq.QL) - area);
                if (format.I(deviceInfo) || format.Z(deviceInfo))
                {
                    if (diff == 0)
                    {
                        best = format;
                        break;
                    }
                    if (diff < bestDiff)
                    {
                        best = format;
                        bestDiff = diff;
                    }
                }
            }
            return best;
        }
        public void Lock()
        {
            // Must be paired with Unlock on the same thread; Monitor.Exit throws
            // SynchronizationLockException if the calling thread doesn't hold the lock.
            Monitor.Enter(this.syncRoot);
        }
        public void Unlock()
        {
            Monitor.Exit(this.syncRoot);
        }
        internal OJV Device
        {
            get
            {
                return this.device;
            }
        }
        public object SyncRoot
        {
            get
            {
                return this.syncRoot;
            }
        }
        public LMV[] ArtworkFormats
        {
            get
            {
                if (this.artworkFormats == null)
                {
                    this.artworkFormats = WMV.I(this.device.ZW.I.Z, this.device.ZW.I.I, this.device.ZW.I);
                    // A null list is logged but not cached, so later reads fetch and log again.
                    if (this.artworkFormats == null)
                    {
                        JKN.I(DAV.I(126216), MKN.AT);
                    }
                }
                return this.artworkFormats;
            }
        }
        public LMV[] ThumbnailFormats
        {
            get
            {
                // Same lazy rule as ArtworkFormats, but fetched without the device info argument.
                if (this.thumbnailFormats == null)
                {
                    this.thumbnailFormats = WMV.I(this.device.ZW.I.Z, this.device.ZW.I.I);
                    if (this.thumbnailFormats == null)
                    {
                        JKN.I(DAV.I(126216), MKN.AT);
                    }
                }
                return this.thumbnailFormats;
            }
        }
        internal GRV Helper
        {
            get
            {
                // Created on first access and then reused.
                if (this.helper == null)
                {
                    this.helper = new GRV(this.device);
                }
                return this.helper;
            }
        }
        internal JAN TaskQueue
        {
            get
            {
                return this.taskQueue;
            }
        }
        public PlaylistCollection Playlists
        {
            get
            {
                return this.playlists;
            }
        }
        MAP XAP.HZ
        {
            get
            {
                return this.playlists;
            }
        }
        HJP PNP.LR
        {
            get
            {
                return this.albums;
            }
        }
        public TPV Albums
        {
            get
            {
                return this.albums;
            }
        }
        /// <summary>
        /// Adds up ExitsCount over all playlists, so an item in several playlists is counted once
        /// per playlist.
        /// </summary>
        public int ExistingItemCount
        {
            get
            {
                int num = 0;
                
                foreach (Playlist playlist in this.playlists)
                {
                    num += playlist.Items.ExitsCount;
                }
                return num;
            }
        }
        public int LibraryItemCount
        {
            get
            {
                int num = 0;
                // MasterPlaylist creates and adds a master when none exists, so reading this count
                // can change the playlists collection.
                Playlist playlist = this.playlists.MasterPlaylist;
                if (playlist != null)
                {
                    num = playlist.Items.Count;
                }
                return num;
            }
        }
        public UIN Features
        {
            get
            {
                return UIN.HZ | UIN.Z | UIN.DL;
            }
        }
        public EIN SyncState
        {
            get
            {
                // A loaded state is reported as EIN.JK when the master has no items, Helper.BL is
                // true and device.VW.VQ is true; the stored value is left unchanged. Reading it
                // can create the helper and a master playlist.
                if (this.syncState == EIN.YK)
                {
                    if (this.LibraryItemCount == 0 && this.Helper.BL)
                    {
                        if (this.device.VW.VQ)
                        {
                            return EIN.JK;
                        }
                    }
                }
                return this.syncState;
            }
            internal set
            {
                // Writes the stored state with no checks.
                this.syncState = value;
            }
        }
        public int SyncVersion
        {
            get
            {
                return ((PKQ)this.playlists).AU;
            }
        }
        public KIN Capabilities
        {
            get
            {
                return capabilities;
            }
        }
        public string[] SupportedTypes
        {
            get
            {
                // The shared static array itself, not a copy.
                return supportedTypes;
            }
        }
        public JXP AdditionalInfo
        {
            get
            {
                return null;
            }
        }
        public NNP SupportedOperations
        {
            get
            {
                return NNP.QR_ | NNP.PR_ | NNP.MR_ | NNP.NJ_ | NNP.YK_ | NNP.IG_;
            }
        }
    }
}
