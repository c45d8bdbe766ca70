/*
 * Returns an ESV array's length as nuint; a null array throws.
 */
namespace A
{
    using System;

    internal sealed class GYV
    {
        internal static nuint I(ESV[] items)
        {
            return (nuint) items.Length;
        }
    }
}
