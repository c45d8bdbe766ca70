/*
 * Reinterprets a native integer as an untyped pointer; callers need unsafe code.
 */
using System;

namespace A
{
    internal sealed class HVF
    {
        internal static unsafe void* I(nint value)
        {
            return (void*)(System.IntPtr)value;
        }
    }
}
