/*
 * Casts a value directly to YLM; a mismatched type throws InvalidCastException.
 */
namespace A
{
    internal sealed class JFV
    {
        internal static YLM I(object value)
        {
            return (YLM)value;
        }
    }
}
