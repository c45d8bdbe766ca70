using System;

namespace ZALRELIN.Device.IOS.Interop
{
    /// <summary>
    /// A CFNumber: a 32-bit integer or a 64-bit float made here, or a number handed over by handle.
    /// </summary>
    public class CFNumber : CFType
    {
        public CFNumber(int value)
            : base(NativeMethods.CFNumberCreate(IntPtr.Zero, new IntPtr(NativeMethods.kCFNumberSInt32Type), ref value))
        {
        }

        public CFNumber(double value)
            : base(NativeMethods.CFNumberCreate(IntPtr.Zero, new IntPtr(NativeMethods.kCFNumberFloat64Type), ref value))
        {
        }

        public CFNumber(IntPtr handle)
            : base(handle)
        {
        }
    }
}
