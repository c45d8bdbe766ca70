namespace ZALRELIN.Device
{
    /// <summary>
    /// A resource that is loaded from and saved to the device.
    /// </summary>
    public interface IMobileSync
    {
        SyncState SyncState { get; }
    }
}
