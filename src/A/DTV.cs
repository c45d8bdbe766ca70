/*
 * Casts a value directly to YWV; a mismatched type throws InvalidCastException.
 */
namespace A
{
    internal sealed class DTV
    {
        internal static YWV I(object value)
        {
            return (YWV)value;
        }
    }
}
