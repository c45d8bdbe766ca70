/*
 * Casts a value directly to NVV; a mismatched type throws InvalidCastException.
 */
namespace A
{
    internal sealed class FHV
    {
        internal static NVV I(object value)
        {
            return (NVV)value;
        }
    }
}
