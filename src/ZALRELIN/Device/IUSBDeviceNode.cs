namespace ZALRELIN.Device
{
    /// <summary>
    /// The system device nodes of a USB device.
    /// </summary>
    public interface IUSBDeviceNode
    {
        /// <summary>
        /// The portable-device (WPD) node, or null when the system has none.
        /// </summary>
        IDeviceNodeInfo WpdNode { get; }
    }
}
