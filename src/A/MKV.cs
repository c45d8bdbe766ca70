/*
 * Returns a URV array's length as nuint; a null array throws.
 */
namespace A
{
    using System;
    using ZALRELIN.Device;

    internal sealed class MKV
    {
        internal static nuint I(URV[] items)
        {
            return (nuint) items.Length;
        }
    }
}
