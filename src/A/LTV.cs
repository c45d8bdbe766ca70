/*
 * Casts a value directly to FWV; a mismatched type throws InvalidCastException.
 */
namespace A
{
    internal sealed class LTV
    {
        internal static FWV I(object value)
        {
            return (FWV)value;
        }
    }
}
