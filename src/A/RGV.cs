/*
 * Returns a ZPV array's length as nuint; a null array throws.
 */
namespace A
{
    using System;

    internal sealed class RGV
    {
        internal static nuint I(ZPV[] items)
        {
            return (nuint) items.Length;
        }
    }
}
