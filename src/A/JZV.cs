/*
 * Casts a value directly to HVV; a mismatched type throws InvalidCastException.
 */
namespace A
{
    internal sealed class JZV
    {
        internal static HVV I(object value)
        {
            return (HVV)value;
        }
    }
}
