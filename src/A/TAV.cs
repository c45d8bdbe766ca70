/*
 * Returns an NQV array's length as nuint; a null array throws.
 */
namespace A
{
    using System;

    internal sealed class TAV
    {
        internal static nuint I(NQV[] items)
        {
            return (nuint) items.Length;
        }
    }
}
