/*
 * Returns an EPV array's length as nuint; a null array throws.
 */
using System;

namespace A
{
    internal sealed class MGV
    {
        internal static nuint I(EPV[] items)
        {
            return (nuint) items.Length;
        }
    }
}
