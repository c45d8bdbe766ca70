/*
 * Casts a value directly to EIV; a mismatched type throws InvalidCastException.
 */
namespace A
{
    internal sealed class IZV
    {
        internal static EIV I(object value)
        {
            return (EIV)value;
        }
    }
}
