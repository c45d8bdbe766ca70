namespace ZALRELIN.Device
{
    /// <summary>
    /// How a connection attempt ended; 0 while no outcome was reported.
    /// </summary>
    public enum DeviceConnectionStatus
    {
        Connected = 1,

        /// <summary>
        /// The device is locked with its passcode, or did not answer its session in time.
        /// </summary>
        DeviceLocked = 2,

        /// <summary>
        /// The device must be activated, or its user has not yet trusted this computer.
        /// </summary>
        PairingProhibited = 3,
    }
}
