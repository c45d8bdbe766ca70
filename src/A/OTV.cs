/*
 * Casts a value directly to CRX; a mismatched type throws InvalidCastException.
 */
using ZALRELIN.Device;

namespace A
{
    internal sealed class OTV
    {
        internal static CRX I(object value)
        {
            return (CRX)value;
        }
    }
}
