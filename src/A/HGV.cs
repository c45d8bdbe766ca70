/*
 * Casts a value directly to SMV; a mismatched type throws InvalidCastException.
 */
namespace A
{
    internal sealed class HGV
    {
        internal static SMV I(object value)
        {
            return (SMV)value;
        }
    }
}
