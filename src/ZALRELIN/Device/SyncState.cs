namespace ZALRELIN.Device
{
    /// <summary>
    /// The load/sync state of a list or manager. The code names the same state in several ways;
    /// those names share one value so that a state set under one name compares equal under another.
    /// </summary>
    public enum SyncState
    {
        /// <summary>
        /// Never loaded.
        /// </summary>
        None = 0,
        Unknown = None,
        Undefined = None,
        Unspecified = None,
        NotLoad = None,
        Silent = None,
        Unsynchronized = None,
        UnSync = None,
        NoSync = None,

        /// <summary>
        /// Loaded once, but the device data changed since: it must be loaded again.
        /// </summary>
        Dirty = 1,
        Dirted = Dirty,
        Dirtied = Dirty,
        Changed = Dirty,
        Modified = Dirty,
        Outdated = Dirty,

        /// <summary>
        /// A load or sync is running.
        /// </summary>
        Loading = 2,
        Busy = Loading,
        Syncing = Loading,
        Synchronizing = Loading,
        SyncProcess = Loading,
        Reading = Loading,
        Getting = Loading,
        Working = Loading,
        Started = Loading,
        Updating = Loading,
        Waitting = Loading,

        /// <summary>
        /// Loaded and in step with the device.
        /// </summary>
        Loaded = 3,
        Synced = Loaded,
        Synchronized = Loaded,
        Sync = Loaded,
        InSync = Loaded,
        Clean = Loaded,
        Normal = Loaded,
        Serialized = Loaded,
        Ready = Loaded,
        Completed = Loaded,
        OK = Loaded,
        Success = Loaded,
        Succeed = Loaded,

        /// <summary>
        /// Loaded, and the device holds nothing for it.
        /// </summary>
        Empty = 4,

        /// <summary>
        /// The last load or sync failed.
        /// </summary>
        Failed = 5,
        Fail = Failed,
        Failure = Failed,
        Error = Failed,
        LoadError = Failed,
        LoadFail = Failed,
        LoadFailed = Failed,
        SynFailed = Failed,
        SyncFailed = Failed,
        Syncfailed = Failed,
        InvalidState = Failed,

        /// <summary>
        /// The last load or sync was cancelled.
        /// </summary>
        Cancelled = 6,

        /// <summary>
        /// A save failed: the items now differ from those on the device (they are shown marked).
        /// </summary>
        DiffType = 7,
    }
}
