/*
 * Returns a BOL array's length as nuint; a null array throws.
 */
using System;

namespace A
{
    internal sealed class HAV
    {
        internal static nuint I(BOL[] items)
        {
            return (nuint) items.Length;
        }
    }
}
