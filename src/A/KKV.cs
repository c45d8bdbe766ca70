/*
 * Returns a YMV array's length as nuint; a null array throws.
 */
namespace A
{
    using System;

    internal sealed class KKV
    {
        internal static nuint I(YMV[] items)
        {
            return (nuint)items.Length;
        }
    }
}
