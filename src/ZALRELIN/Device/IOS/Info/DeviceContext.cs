namespace ZALRELIN.Device.IOS.Info
{
    /// <summary>
    /// What a device media library needs of its device.
    /// </summary>
    internal class DeviceContext
    {
        private readonly IOSDevice device;

        public DeviceContext(IOSDevice device)
        {
            this.device = device;
        }

        public IOSDeviceInfo DeviceInfo
        {
            get { return device.DeviceInfo; }
        }
    }
}
