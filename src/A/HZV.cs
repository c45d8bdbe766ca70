/*
 * Returns a YBV.OBV array's length as nuint; a null array throws.
 */
namespace A
{
    using System;

    internal sealed class HZV
    {
        internal static nuint I(YBV.OBV[] items)
        {
            return (nuint) items.Length;
        }
    }
}
