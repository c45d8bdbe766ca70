/*
 * Casts a value directly to EPV; a mismatched type throws InvalidCastException.
 */
namespace A
{
    internal sealed class IGV
    {
        internal static EPV I(object value)
        {
            return (EPV)value;
        }
    }
}
