/*
 * Returns an RVL.IVL array's length as nuint; a null array throws.
 */
namespace A
{
    using System;

    internal sealed class RZV
    {
        internal static nuint I(RVL.IVL[] items)
        {
            return (nuint) items.Length;
        }
    }
}
