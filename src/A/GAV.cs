/*
 * Returns a TWV array's length as nuint; a null array throws.
 */
using System;

namespace A
{
    internal sealed class GAV
    {
        internal static nuint I(TWV[] items)
        {
            return (nuint) items.Length;
        }
    }
}
