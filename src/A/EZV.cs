/*
 * Casts a value directly to IKQ; a mismatched type throws InvalidCastException.
 */
namespace A
{
    internal sealed class EZV
    {
        internal static IKQ I(object value)
        {
            return (IKQ)value;
        }
    }
}
