namespace ZALRELIN.Device
{
    /// <summary>
    /// Whether a device node is usable.
    /// </summary>
    public enum DeviceNodeStatus
    {
        /// <summary>
        /// The node is present with its driver started.
        /// </summary>
        Connected,
        /// <summary>
        /// The node is known but not usable (removed, or its driver not started).
        /// </summary>
        Disconnected
    }
}
