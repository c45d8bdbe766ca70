using ZALRELIN.Device.IOS;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// The entries of one device directory, with their changes kept until a save sends them.
    /// Loading fills it with ListAdd, without recording additions.
    /// </summary>
    public abstract class BaseDeviceFileInfoList : DataItemList<BaseDeviceFileSystemInfo, IFileSystemInfo>
    {
        private readonly MobileSyncSupports syncSupports;
        private readonly MobileSyncMethods syncMethods;

        /// <summary>
        /// The state of the last load, set by the subclass's load.
        /// </summary>
        protected SyncState syncState;

        protected BaseDeviceFileInfoList(MobileSyncSupports syncSupports, MobileSyncMethods syncMethods)
        {
            this.syncSupports = syncSupports;
            this.syncMethods = syncMethods;
        }

        /// <summary>
        /// Adds an entry as Added. Declared here so that an entry, which is also an
        /// IFileSystemInfo, takes this overload.
        /// </summary>
        public new void Add(BaseDeviceFileSystemInfo item)
        {
            base.Add(item);
        }

        public SyncState SyncState
        {
            get { return syncState; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return syncSupports; }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return syncMethods; }
        }
    }
}
