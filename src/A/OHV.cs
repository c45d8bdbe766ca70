/*
 * Returns a YBV array's length as nuint; a null array throws.
 */
namespace A
{
    using System;

    internal sealed class OHV
    {
        internal static nuint I(YBV[] items)
        {
            return (nuint) items.Length;
        }
    }
}
