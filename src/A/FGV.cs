/*
 * Casts a value to SSV using as, so a mismatch yields null.
 */
namespace A
{
    internal sealed class FGV
    {
        internal static SSV I(object value)
        {
            return (SSV)(value as SSV);
        }
    }
}
