/*
 * Returns a byte array's length as nuint; a null array throws.
 */
namespace A
{
    using System;

    internal sealed class BAV
    {
        internal static nuint I(byte[] items)
        {
            return (nuint)items.Length;
        }
    }
}
