/*
 * Returns a TQV array's length as nuint; a null array throws.
 */
using System;

namespace A
{
    internal sealed class FTV
    {
        internal static nuint I(TQV[] items)
        {
            return (nuint)items.Length;
        }
    }
}
