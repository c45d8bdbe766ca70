namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// The device's AirTraffic host: the ATC connection the device keeps for media syncs
    /// (AMDevice.AirTraff), stopped with the device and started again on its next use.
    /// </summary>
    public class AirTraff : AirTrafficService
    {
        public AirTraff(AMDevice device)
            : base(device)
        {
        }

        /// <summary>
        /// The signature (".cig") of a sync plist. Its algorithm belongs to Apple's AirTrafficHost
        /// library, which this host does not load, so no signature is produced: the result is
        /// null and callers send the plist without one.
        /// </summary>
        public static byte[] CalcHashCig(byte[] plist)
        {
            return null;
        }
    }
}
