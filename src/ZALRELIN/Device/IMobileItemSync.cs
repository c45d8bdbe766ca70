namespace ZALRELIN.Device
{
    /// <summary>
    /// An item that saves its own change to the device.
    /// </summary>
    public interface IMobileItemSync
    {
        IAsyncTask Save(SyncItemCompletedHandler completed, object userState);
    }
}
