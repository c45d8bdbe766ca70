/*
 * Returns an MIV array's length as nuint; a null array throws.
 */
namespace A
{
    using System;

    internal sealed class MEV
    {
        internal static nuint I(MIV[] items)
        {
            return (nuint) items.Length;
        }
    }
}
