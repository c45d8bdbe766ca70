using System;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// The socket of a service started directly in a lockdown session (Session.StartService).
    /// </summary>
    public class AppleSocket : Socket
    {
        public AppleSocket(IntPtr handle)
            : base(handle)
        {
        }
    }
}
