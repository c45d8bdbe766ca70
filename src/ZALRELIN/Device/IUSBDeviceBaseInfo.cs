namespace ZALRELIN.Device
{
    /// <summary>
    /// Identity of a device connected by USB.
    /// </summary>
    public interface IUSBDeviceBaseInfo
    {
        IUSBDeviceNode DeviceNode { get; }

        /// <summary>
        /// The device's serial number as the USB bus reports it.
        /// </summary>
        string PSN { get; }
    }
}
