/*
 * Reports phone storage space for an iOS device by reading the "com.apple.disk_usage" dictionary
 * over a device session. Load runs the query on an async task, moving the sync state from Loading
 * to Loaded or Unknown and bumping the sync version. The Memory and Card getters run the same
 * query again on every read, without touching state or version. The system figures fill the Memory
 * entry and the data figures fill the Card entry, while ExternalCard is fixed as unmounted with
 * zero sizes. Keys missing from the dictionary read as 0.
 */
using System;

using ZALRELIN.Device.IOS.Protocols;
using IOSProtocol = ZALRELIN.Device.IOS.Protocols;
using Serialization = ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS
{
    internal class StorageSpaceInfos : IStorageSpaceInfos, IMobileReadSync
    {
        private IOSDevice device;
        /// <summary>
        /// Changed by MarkDirted, Load and LoadWorker; exposed through SyncState.
        /// </summary>
        private SyncState syncState;//状态
        /// <summary>
        /// Counts finished load attempts so callers can tell when fresh figures arrived.
        /// </summary>
        private int syncVersion;
        /// <summary>
        /// Sizes start at 0 and stay there until a query succeeds.
        /// </summary>
        private StorageSpaceInfo memory = new StorageSpaceInfo(0, 0, 0, string.Empty, StoreMedium.Phone, StorageMountState.Mounted);
        private StorageSpaceInfo card = new StorageSpaceInfo(0, 0, 0, "/", StoreMedium.SD, StorageMountState.Mounted);
        /// <summary>
        /// Nothing in this class loads or mounts this entry.
        /// </summary>
        private StorageSpaceInfo externalCard = new StorageSpaceInfo(0, 0, 0, string.Empty, StoreMedium.Unknown, StorageMountState.Unmounted);

        #region 构造与析构
        public StorageSpaceInfos(IOSDevice device)
        {
            if (device == null)
                throw new ArgumentNullException("device");
            this.device = device;
        }
        #endregion
        #region 重置
        /// <summary>
        /// Only flags the figures as stale; no query runs until Load is called.
        /// </summary>
        public void MarkDirted()
        { syncState = SyncState.Changed; }
        #endregion

        #region IMobileReadSync
        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            // Set before the task starts so the state reads Loading while the worker is still
            // running.
            syncState = SyncState.Loading;
            AsyncTask task = new AsyncTask(LoadWorker, null, completed, userState);
            task.Start();
            return task;
        }
        #endregion

        #region 磁盘空间
        private bool LoadWorker(AsyncTask task, object userState)
        {
            Serialization.NSDictionary tmp = null;
            using (IOSProtocol.Session session = device.NewSession)
            {
                // With no session the worker returns false at once, before the state or version is
                // changed.
                if (session == null) return false;
                tmp = session.GetDictValue("com.apple.disk_usage");
            }
            bool success = (tmp != null);
            if (tmp != null)
            {
                // Each missing key falls back to 0, so a partial dictionary still yields figures.
                long memAvailable = tmp.TryGetValue("TotalSystemAvailable", (long)0);
                long memCapacity = tmp.TryGetValue("TotalSystemCapacity", (long)0);

                long cardCapacity = tmp.TryGetValue("TotalDataCapacity", (long)0);
                long cardAvailable = tmp.TryGetValue("TotalDataAvailable", (long)0);

                memory.Load(memCapacity, memAvailable);
                card.Load(cardCapacity, cardAvailable);

                syncState = SyncState.Loaded;
            }//ok
            else
            {
                syncState = SyncState.Unknown;
            }

            // Incremented whether or not the dictionary was read, once a session was opened.
            syncVersion++;
            return success;
        }
        /// <summary>
        /// Same query as LoadWorker but synchronous and silent; on failure the previous figures are
        /// kept.
        /// </summary>
        private void LoadDiskUsage()
        {
            Serialization.NSDictionary tmp = null;
            using (IOSProtocol.Session session = device.NewSession)
            {
                if (session == null) return ;
                tmp = session.GetDictValue("com.apple.disk_usage");
            }
            if (tmp != null)
            {
                long memAvailable = tmp.TryGetValue("TotalSystemAvailable", (long)0);
                long memCapacity = tmp.TryGetValue("TotalSystemCapacity", (long)0);

                long cardCapacity = tmp.TryGetValue("TotalDataCapacity", (long)0);
                long cardAvailable = tmp.TryGetValue("TotalDataAvailable", (long)0);

                memory.Load(memCapacity, memAvailable);
                card.Load(cardCapacity, cardAvailable);
            }
        }
        public IStorageSpaceInfo Memory
        {
            get
            {
                // Each read opens a new device session, so repeated reads each cost a round trip.
                LoadDiskUsage();
                return memory;
            }
        }
        public IStorageSpaceInfo Card
        {
            get
            {
                LoadDiskUsage();
                return card;
            }
        }
        public IStorageSpaceInfo ExternalCard
        {
            get
            {
                return externalCard;
            }
        }
        #endregion

        public SyncState SyncState
        { get { return syncState; } }
        public int SyncVersion
        { get{ return syncVersion;} }
        /// <summary>
        /// Only loading is supported; there is no save path.
        /// </summary>
        public MobileSyncSupports SyncSupports
        { get{return MobileSyncSupports.Load;}}

        public event EventHandler MountedChanged;
        protected virtual void OnMountedChanged(EventArgs e)
        {
            // Raised only when a handler is attached; no code shown here calls this method.
            if (MountedChanged != null)
                MountedChanged(this, e);
        }
    }//class StorageSpaceInfos

    internal class StorageSpaceInfo : IStorageSpaceInfo
    {
        private long total;
        private long available;
        private long used;
        /// <summary>
        /// Every instance reports "Phone", whatever its medium.
        /// </summary>
        private string name = "Phone";//internal storage
        private string rootPath;
        private StoreMedium storeMedium;
        private StorageMountState mountState;

        public StorageSpaceInfo(long total, long available, long used,
            string rootPath, StoreMedium storeMedium, StorageMountState mountState)
        {
            this.total = total;
            this.available = available;
            this.used = used;
            this.rootPath = rootPath;
            this.storeMedium = storeMedium;
            this.mountState = mountState;
        }
        /// <summary>
        /// Used is derived rather than read: a capacity of 64000 and 20000 available gives 44000
        /// used.
        /// </summary>
        public void Load(long total, long available)
        {
            this.total = total;
            this.available = available;
            this.used = total - available;
        }//Load
        public string Name
        { get { return name; } }//Name
        public long Total
        { get { return total; } }//Capacity
        public long Available
        { get { return available; } }//Available
        public long Used
        { get { return used; } }//UsedSpace
        public StoreMedium StoreMedium
        { get { return storeMedium; } }
        public string RootPath
        { get { return rootPath; } }//RootPath
        public StorageMountState MountState
        { get { return mountState; } }
        /// <summary>
        /// Always true, whatever the medium or mount state.
        /// </summary>
        public bool CanWrite
        { get { return true; } }
    }//class StorageSpaceInfo
}//namespace ZALRELIN.Device.IOS
