namespace ZALRELIN.Device
{
    /// <summary>
    /// The identity of a device as the bus reports it when the device arrives.
    /// </summary>
    public class DeviceBaseInfo : IDeviceBaseInfo
    {
        private readonly string friendlyName;
        private readonly string manufacturer;
        private readonly string model;
        private readonly MobilePlatformID osPlatform;
        private readonly string psn;

        public DeviceBaseInfo(string friendlyName, string manufacturer, string model, MobilePlatformID osPlatform, string psn)
        {
            this.friendlyName = friendlyName;
            this.manufacturer = manufacturer;
            this.model = model;
            this.osPlatform = osPlatform;
            this.psn = psn;
        }

        /// <summary>
        /// The name the device is shown under until it reports its own.
        /// </summary>
        public string FriendlyName
        {
            get { return friendlyName; }
        }

        public string Manufacturer
        {
            get { return manufacturer; }
        }

        public string Model
        {
            get { return model; }
        }

        public MobilePlatformID OSPlatform
        {
            get { return osPlatform; }
        }

        public string PSN
        {
            get { return psn; }
        }
    }
}
