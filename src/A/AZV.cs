/*
 * Returns a YBV.QBV array's length as nuint; a null array throws.
 */
namespace A
{
    using System;

    internal sealed class AZV
    {
        internal static nuint I(YBV.QBV[] items)
        {
            return (nuint)items.Length;
        }
    }
}
