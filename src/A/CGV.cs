/*
 * Casts a value to VMV using as, so a mismatch yields null.
 */
namespace A
{
    internal sealed class CGV
    {
        internal static VMV I(object value)
        {
            return (VMV)(value as VMV);
        }
    }
}
