/*
 * Casts a value directly to SIV; a mismatched type throws InvalidCastException.
 */
using ZALRELIN.Device;

namespace A
{
    internal sealed class NEV
    {
        internal static SIV I(object value)
        {
            return (SIV)value;
        }
    }
}
