namespace ZALRELIN.Device
{
    /// <summary>
    /// A resource that can be loaded in more than one way (from the device, from its backup).
    /// </summary>
    public interface IMobileWayReadSync
    {
        IAsyncTask Load(MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState);
    }
}
