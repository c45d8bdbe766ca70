namespace ZALRELIN.Device
{
    /// <summary>
    /// How a connection was made; 0 when no mode was set.
    /// </summary>
    public enum DeviceConnectionMode
    {
        /// <summary>
        /// The connection the whole app works with; its device is reported to the collector.
        /// </summary>
        Global = 1,
    }
}
