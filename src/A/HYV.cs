/*
 * Returns a GSV.ISV array's length as nuint; a null array throws.
 */
namespace A
{
    using System;

    internal sealed class HYV
    {
        internal static nuint I(GSV.ISV[] items)
        {
            return (nuint) items.Length;
        }
    }
}
