namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// What is known about a connected iOS device.
    /// </summary>
    public interface IIOSDeviceBaseInfo : IDeviceInfo
    {
    }
}
