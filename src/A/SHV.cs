/*
 * Returns an EBV array's length as nuint; a null array throws.
 */
namespace A
{
    using System;

    internal sealed class SHV
    {
        internal static nuint I(EBV[] items)
        {
            return (nuint) items.Length;
        }
    }
}
