/*
 * Returns a TIV array's length as nuint; a null array throws.
 */
using System;

namespace A
{
    internal sealed class GGV
    {
        internal static nuint I(TIV[] items)
        {
            return (nuint) items.Length;
        }
    }
}
