/*
 * Casts a value directly to ZMV; a mismatched type throws InvalidCastException.
 */
namespace A
{
    internal sealed class CYV
    {
        internal static ZMV I(object value)
        {
            return (ZMV)value;
        }
    }
}
