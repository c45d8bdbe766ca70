namespace ZALRELIN.Device
{
    /// <summary>
    /// Which kind of load a manager or its load task is asked for; each task reads the kinds it
    /// knows and treats the rest as a normal load.
    /// </summary>
    public enum SyncLoadKind
    {
        /// <summary>
        /// No kind given (the default value).
        /// </summary>
        Unspecified = 0,
        Normal,
        Load,
        Loading,
        Async,
        Sync,
        Full,
        FullLoad,
        All,
        skAll,
        Total,
        StatAll,
        Partial,
        Touched,
        Reload,

        /// <summary>
        /// Reloads even what is already loaded.
        /// </summary>
        ReloadAll,
        Both,
        Local,
        IOS,
        Function,
        BackupDB,
        BackupPhotos,
        AlarmClock,
    }
}
