/*
 * Casts a value to CIV using as, giving null on mismatch.
 */
namespace A
{
    internal sealed class JGV
    {
        internal static CIV I(object value)
        {
            return (value as CIV);
        }
    }
}
