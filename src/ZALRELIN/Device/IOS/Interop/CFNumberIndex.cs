/*
 * Wraps a handle whose first four bytes are read directly as an integer.
 */
using System;
using System.Runtime.InteropServices;
using ZALRELIN.Device.IOS.Interop.MobileDevice;

namespace ZALRELIN.Device.IOS.Interop
{
    public class CFNumberIndex : CFType
    {
        public CFNumberIndex()
        {
        }

        public CFNumberIndex(IntPtr handle)
            : base(handle)
        {
        }

        public int ToInteger()
        {
            // Reads the Int32 stored at the handle address with Marshal, not through a
            // CoreFoundation number call.
            return Marshal.ReadInt32(handle);
        }

        public static implicit operator CFNumberIndex(IntPtr Index)
        {
            return new CFNumberIndex(Index);
        }
    }
}
