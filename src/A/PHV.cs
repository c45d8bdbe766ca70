/*
 * Casts a value directly to EBV; a mismatched type throws InvalidCastException.
 */
namespace A
{
    internal sealed class PHV
    {
        internal static EBV I(object value)
        {
            return (EBV)value;
        }
    }
}
