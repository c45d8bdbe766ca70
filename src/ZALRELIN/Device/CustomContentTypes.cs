using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Content a custom restore or helper app deals with. SMSDB is the message database, and so
    /// includes the Sms bit; iOSGuard is the helper app on the phone.
    /// </summary>
    [Flags]
    public enum CustomContentTypes
    {
        None = 0,
        Sms = 0x1,
        SMSDB = Sms | 0x2,
        iOSGuard = 0x4,
    }
}
