/*
 * Casts a value directly to OIV; a mismatched type throws InvalidCastException.
 */
namespace A
{
    internal sealed class REV
    {
        internal static OIV I(object value)
        {
            return (OIV)value;
        }
    }
}
