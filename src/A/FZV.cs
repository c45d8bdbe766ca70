/*
 * Casts a value to EBV using as, so a mismatch yields null.
 */
namespace A
{
    internal sealed class FZV
    {
        internal static EBV I(object value)
        {
            return (EBV)(value as EBV);
        }
    }
}
