/*
 * Wraps an unmanaged pointer in an IntPtr that holds the same address.
 */
namespace A
{
    using System;

    internal sealed class MZV
    {
        internal static unsafe IntPtr I(void* pointer)
        {
            return (IntPtr)pointer;
        }
    }
}
