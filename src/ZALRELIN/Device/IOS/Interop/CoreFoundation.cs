using System;

namespace ZALRELIN.Device.IOS.Interop
{
    /// <summary>
    /// CoreFoundation queries on a raw CFTypeRef.
    /// </summary>
    public static class CoreFoundation
    {
        /// <summary>
        /// The CF type ID of the object: 7 string, 17 dictionary, 18 array, 19 data, 21 boolean,
        /// 22 number.
        /// </summary>
        public static int CFGetTypeID(IntPtr cf)
        {
            return NativeMethods.CFGetTypeID(cf);
        }
    }
}
