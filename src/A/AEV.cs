/*
 * Casts a value directly to IIV; a mismatched type throws InvalidCastException.
 */
namespace A
{
    internal sealed class AEV
    {
        internal static IIV I(object value)
        {
            return (IIV)value;
        }
    }
}
