/*
 * Wraps a CoreFoundation boolean handle; the bool constructor takes the shared kCFBooleanTrue or
 * kCFBooleanFalse constant from API.Instance instead of creating a value.
 */
using System;
using ZALRELIN.Device.IOS.Interop.MobileDevice;

namespace ZALRELIN.Device.IOS.Interop
{
    public class CFBoolean : CFType
    {
        public CFBoolean()
        {
        }

        public CFBoolean(bool value)
            : base(value ? API.Instance.kCFBooleanTrue : API.Instance.kCFBooleanFalse)
        {
        }

        public CFBoolean(IntPtr handle)
            : base(handle)
        {
        }
    }
}
