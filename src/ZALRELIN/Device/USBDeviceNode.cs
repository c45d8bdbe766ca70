namespace ZALRELIN.Device
{
    /// <summary>
    /// The system device nodes found for a USB device. A device reached through Apple's
    /// MobileDevice library has none of its own; its portable-device node is given when the
    /// system has one (Windows), otherwise null.
    /// </summary>
    public class USBDeviceNode : IUSBDeviceNode
    {
        private readonly IDeviceNodeInfo wpdNode;

        public USBDeviceNode(IDeviceNodeInfo wpdNode)
        {
            this.wpdNode = wpdNode;
        }

        public IDeviceNodeInfo WpdNode
        {
            get { return wpdNode; }
        }
    }
}
