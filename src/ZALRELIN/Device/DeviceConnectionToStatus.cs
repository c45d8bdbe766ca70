namespace ZALRELIN.Device
{
    /// <summary>
    /// Stage a device connection is brought to, in order: the USB port sees the device, it is
    /// activated, and the connection is completed.
    /// </summary>
    public enum DeviceConnectionToStatus
    {
        None = 0,
        UsbPortDeviceConnected,
        InActivated,
        ConnectionCompleted,
    }
}
