namespace ZALRELIN.Device
{
    /// <summary>
    /// Reads the list of apps of the device.
    /// </summary>
    public interface IAppListManager
    {
        IAppListItemList AppList { get; }
    }
}
