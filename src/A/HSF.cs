/*
 * Returns whether the two native pointer-sized integers hold equal values.
 */
using System;
namespace A
{
    internal sealed class HSF
    {
        internal static bool I(System.IntPtr left, nint right)
        {
            return left == right;
        }
    }
}
