/*
 * Casts a value directly to KBV; a mismatched type throws InvalidCastException.
 */
namespace A
{
    internal sealed class NHV
    {
        internal static KBV I(object value)
        {
            return (KBV)value;
        }
    }
}
