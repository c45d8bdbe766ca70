/*
 * Casts a value to YBV using as, so a mismatch yields null.
 */
namespace A
{
    internal sealed class KZV
    {
        internal static YBV I(object value)
        {
            return (YBV)(value as YBV);
        }
    }
}
