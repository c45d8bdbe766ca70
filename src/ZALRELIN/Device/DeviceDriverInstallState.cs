namespace ZALRELIN.Device
{
    /// <summary>
    /// Which driver a phone is served by on this computer; 0 while none is known.
    /// </summary>
    public enum DeviceDriverInstallState
    {
        None = 0,

        /// <summary>
        /// The phone is handled as an Android phone (the app's own driver), not by Apple's
        /// MobileDevice; set while a task takes the phone out of the iOS connection handling.
        /// </summary>
        Android,
    }
}
