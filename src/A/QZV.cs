/*
 * Casts a value directly to CIV; a mismatched type throws InvalidCastException.
 */
namespace A
{
    internal sealed class QZV
    {
        internal static CIV I(object value)
        {
            return (CIV)value;
        }
    }
}
