namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// The device's location simulation service (com.apple.dt.simulatelocation, served once the
    /// developer disk image is mounted). It takes raw bytes without the length frame of the other
    /// services: a 32-bit command (0 sets a location, 1 stops simulating) followed by its data.
    /// </summary>
    public class SimulateLocationService : Service
    {
        public const string ServiceName = "com.apple.dt.simulatelocation";

        public SimulateLocationService(AMDevice device)
            : base(device, ServiceName)
        {
        }

        /// <summary>
        /// Sends the bytes of <paramref name="buffer"/> from <paramref name="offset"/> to its end as
        /// they are, with no length in front; false when the service is not started or the send
        /// fails.
        /// </summary>
        public bool SendRawPacket(byte[] buffer, int offset)
        {
            if (!Started || buffer == null || offset < 0 || offset > buffer.Length)
            {
                return false;
            }
            return Socket.FixSizeSend(buffer, offset, buffer.Length - offset);
        }
    }
}
