/*
 * Casts a value directly to MIV; a mismatched type throws InvalidCastException.
 */
namespace A
{
    internal sealed class JEV
    {
        internal static MIV I(object value)
        {
            return (MIV)value;
        }
    }
}
