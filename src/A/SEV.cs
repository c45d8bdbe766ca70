/*
 * Casts a value directly to PIV; a mismatched type throws InvalidCastException.
 */
using ZALRELIN.Device.IOS.Calendars;

namespace A
{
    internal sealed class SEV
    {
        internal static PIV I(object value)
        {
            return (PIV)value;
        }
    }
}
