namespace ZALRELIN.Device
{
    /// <summary>
    /// Starts the load of an IMobileReadSync.
    /// </summary>
    public static class IMobileReadSyncHelper
    {
        public static IAsyncTask Load(this IMobileReadSync sync)
        {
            return Load(sync, default(SyncLoadKind), null, null);
        }

        public static IAsyncTask Load(this IMobileReadSync sync, SyncLoadKind loadKind)
        {
            return Load(sync, loadKind, null, null);
        }

        /// <summary>
        /// Starts the load and returns its task; null when there is nothing to load from. The
        /// object loads in the way it supports, whatever <paramref name="loadKind"/> says.
        /// </summary>
        public static IAsyncTask Load(this IMobileReadSync sync, SyncLoadKind loadKind, SyncCompletedHandler completed, object userState)
        {
            if (sync == null)
            {
                return null;
            }
            return sync.Load(completed, userState);
        }
    }
}
