namespace ZALRELIN.Device
{
    /// <summary>
    /// A connection to a device attached by USB, whose system device nodes can be reconnected.
    /// </summary>
    public interface IUSBDeviceConnection : IDeviceConnection
    {
    }
}
