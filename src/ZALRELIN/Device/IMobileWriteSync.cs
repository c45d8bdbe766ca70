namespace ZALRELIN.Device
{
    /// <summary>
    /// A resource whose changes are written to the device.
    /// </summary>
    public interface IMobileWriteSync
    {
        IAsyncTask Save(SyncCompletedHandler completed, object userState);

        /// <summary>
        /// Deletes everything of the resource on the device.
        /// </summary>
        IAsyncTask ClearAll(SyncCompletedHandler completed, object userState);
    }
}
