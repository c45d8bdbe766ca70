/*
 * Returns an ROV array's length as nuint; a null array throws.
 */
namespace A
{
    using System;
    using ZALRELIN.Device;

    internal sealed class OZV
    {
        internal static nuint I(ROV[] items)
        {
            return (nuint) items.Length;
        }
    }
}
