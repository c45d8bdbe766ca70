/*
 * Turns an IntPtr back into a raw void pointer to the same address.
 */
namespace A
{
    using System;

    internal sealed class NKV
    {
        internal static unsafe void* I(IntPtr pointer)
        {
            return (void*)pointer;
        }
    }
}
