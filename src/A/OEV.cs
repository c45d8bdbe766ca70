/*
 * Returns an XNV array's length as nuint; a null array throws.
 */
namespace A
{
    using System;

    internal sealed class OEV
    {
        internal static nuint I(XNV[] items)
        {
            return (nuint) items.Length;
        }
    }
}
