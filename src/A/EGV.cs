/*
 * Returns a VMV array's length as nuint; a null array throws.
 */
using System;

namespace A
{
    internal sealed class EGV
    {
        internal static nuint I(VMV[] items)
        {
            return (nuint) items.Length;
        }
    }
}
