/*
 * Casts a value directly to GWV; a mismatched type throws InvalidCastException.
 */
namespace A
{
    internal sealed class KAV
    {
        internal static GWV I(object value)
        {
            return (GWV)value;
        }
    }
}
