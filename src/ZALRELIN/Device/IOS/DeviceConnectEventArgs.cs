using System;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// A device came (Connection) or went (Disconnect); Device is the device concerned.
    /// </summary>
    public class DeviceConnectEventArgs : EventArgs
    {
        private readonly DeviceConnectAction action;
        private readonly IMobileDevice device;

        public DeviceConnectEventArgs(DeviceConnectAction action, IMobileDevice device)
        {
            this.action = action;
            this.device = device;
        }

        public DeviceConnectAction Action
        {
            get { return action; }
        }

        public IMobileDevice Device
        {
            get { return device; }
        }
    }
}
