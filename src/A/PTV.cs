/*
 * Casts a value directly to FRX; a mismatched type throws InvalidCastException.
 */
namespace A
{
    internal sealed class PTV
    {
        internal static FRX I(object value)
        {
            return (FRX)value;
        }
    }
}
