/*
 * Tests two IntPtr values for equality by comparing their addresses.
 */
namespace A
{
    using System;

    internal sealed class PGV
    {
        internal static bool I(IntPtr left, IntPtr right)
        {
            return (left == right);
        }
    }
}
