/*
 * Allocates a URV array of the given length; a negative length throws.
 */
using ZALRELIN.Device;

namespace A
{
    internal sealed class AKV
    {
        internal static URV[] I(int length)
        {
            return new URV[length];
        }
    }
}
