/*
 * Converts an untyped pointer to a native integer; callers need unsafe code.
 */
using System;
namespace A
{
    internal sealed class NRF
    {
        internal static unsafe nint I(void* pointer)
        {
            return (System.IntPtr)pointer;
        }
    }
}
