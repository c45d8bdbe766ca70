/*
 * Casts a value directly to YMV; a mismatched type throws InvalidCastException.
 */
namespace A
{
    internal sealed class BEV
    {
        internal static YMV I(object value)
        {
            return (YMV)value;
        }
    }
}
