namespace ZALRELIN.Device
{
    /// <summary>
    /// Error codes a device task reports in its ErrorCode besides the protocol's own.
    /// </summary>
    public static class DeviceError
    {
        /// <summary>
        /// The connection to the device (or to the app on it) was lost during the task.
        /// </summary>
        public const int DisConnected = -2;
    }
}
