/*
 * Casts a value to LPB using as, so a mismatch yields null.
 */
namespace A
{
    internal sealed class BZV
    {
        internal static LPB I(object value)
        {
            return (LPB)(value as LPB);
        }
    }
}
