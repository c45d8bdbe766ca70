namespace ZALRELIN.Device
{
    /// <summary>
    /// Something that is loaded from the device as a whole.
    /// </summary>
    public interface IMobileReadSync
    {
        /// <summary>
        /// Starts the load and returns its task.
        /// </summary>
        IAsyncTask Load(SyncCompletedHandler completed, object userState);
    }
}
