namespace ZALRELIN.Device
{
    /// <summary>
    /// Manages the apps installed on the device.
    /// </summary>
    public interface IAppManager
    {
        IAppItemList Applications { get; }
    }
}
