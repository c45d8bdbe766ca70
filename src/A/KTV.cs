/*
 * Casts a value to TWV using as, giving null on mismatch.
 */
namespace A
{
    internal sealed class KTV
    {
        internal static TWV I(object value)
        {
            return (value as TWV);
        }
    }
}
