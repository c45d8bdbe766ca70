namespace ZALRELIN.Device
{
    /// <summary>
    /// The identity of a device attached by USB, with the system device nodes it appears as.
    /// </summary>
    public class USBDeviceBaseInfo : DeviceBaseInfo, IUSBDeviceBaseInfo
    {
        private readonly IUSBDeviceNode deviceNode;

        public USBDeviceBaseInfo(string friendlyName, string manufacturer, string model, MobilePlatformID osPlatform, string psn, IUSBDeviceNode deviceNode)
            : base(friendlyName, manufacturer, model, osPlatform, psn)
        {
            this.deviceNode = deviceNode;
        }

        public IUSBDeviceNode DeviceNode
        {
            get { return deviceNode; }
        }
    }
}
