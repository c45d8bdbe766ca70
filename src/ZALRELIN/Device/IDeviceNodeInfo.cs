namespace ZALRELIN.Device
{
    /// <summary>
    /// A node of the system's device tree (Windows: a device instance) that a USB device appears
    /// as, for example its portable-device node.
    /// </summary>
    public interface IDeviceNodeInfo
    {
        /// <summary>
        /// The system's id of the node (its device instance path).
        /// </summary>
        string Id { get; }

        /// <summary>
        /// The key of the node's driver in the system's driver registry.
        /// </summary>
        string DriverKey { get; }

        DeviceNodeStatus Status { get; }
    }
}
