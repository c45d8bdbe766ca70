/*
 * Returns an LMV array's length as nuint; a null array throws.
 */
namespace A
{
    using System;
    using ZALRELIN.Device;

    internal sealed class PKV
    {
        internal static nuint I(LMV[] items)
        {
            return (nuint) items.Length;
        }
    }
}
