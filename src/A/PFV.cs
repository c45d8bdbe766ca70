/*
 * Casts a value to OXP using as, so a mismatch yields null.
 */
namespace A
{
    internal sealed class PFV
    {
        internal static OXP I(object value)
        {
            return (OXP)(value as OXP);
        }
    }
}
