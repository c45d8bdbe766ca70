/*
 * Casts a value directly to string; null passes through, other types throw.
 */
namespace A
{
    internal sealed class NGV
    {
        internal static string I(object value)
        {
            return (string)value;
        }
    }
}
