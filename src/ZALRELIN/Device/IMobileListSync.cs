namespace ZALRELIN.Device
{
    /// <summary>
    /// A manager whose lists are loaded and saved as a whole.
    /// </summary>
    public interface IMobileListSync
    {
        IAsyncTask Load(SyncCompletedHandler completed, object userState);

        IAsyncTask Save(SyncCompletedHandler completed, object userState);

        IAsyncTask Save(SyncCompletedHandler completed, SyncItemCompletedHandler itemCompleted, object userState);

        int SyncVersion { get; }
    }
}
