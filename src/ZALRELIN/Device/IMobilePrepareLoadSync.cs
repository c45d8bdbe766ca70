namespace ZALRELIN.Device
{
    /// <summary>
    /// A manager that checks whether it can load for a given purpose.
    /// </summary>
    public interface IMobilePrepareLoadSync
    {
        IAsyncTask CheckLoad(PurposeOfPrepareLoad purpose, SyncCompletedHandler completed, object userState);
    }
}
