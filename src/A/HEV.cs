/*
 * Casts a value directly to LMV; a mismatched type throws InvalidCastException.
 */
namespace A
{
    internal sealed class HEV
    {
        internal static LMV I(object value)
        {
            return (LMV)value;
        }
    }
}
