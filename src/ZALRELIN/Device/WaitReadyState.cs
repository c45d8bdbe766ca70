namespace ZALRELIN.Device
{
    /// <summary>
    /// What a connection waits for before it reports the device ready again.
    /// </summary>
    public enum WaitReadyState
    {
        /// <summary>
        /// The device is activated.
        /// </summary>
        Activated,

        /// <summary>
        /// The device's media (storage) interface is ready.
        /// </summary>
        MediaReady,

        /// <summary>
        /// The device has disconnected (e.g. it is rebooting).
        /// </summary>
        WaitDisconnect,

        /// <summary>
        /// The device has come back and lockdown answers again.
        /// </summary>
        WaitLockdownReconnect,
    }
}
