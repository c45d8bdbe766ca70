/*
 * Returns a GWV array's length as nuint; a null array throws.
 */
using System;

namespace A
{
    internal sealed class EAV
    {
        internal static nuint I(GWV[] items)
        {
            return (nuint) items.Length;
        }
    }
}
