namespace ZALRELIN.Device
{
    /// <summary>
    /// What the bus tells of a device before any session with it is opened.
    /// </summary>
    public interface IDeviceBaseInfo
    {
        string Manufacturer { get; }

        string Model { get; }

        MobilePlatformID OSPlatform { get; }

        /// <summary>
        /// The product serial number; for an iPhone also its unique device id.
        /// </summary>
        string PSN { get; }
    }
}
