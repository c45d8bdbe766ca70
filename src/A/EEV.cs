/*
 * Casts a value to NAP using as, so a mismatch yields null.
 */
namespace A
{
    internal sealed class EEV
    {
        internal static NAP I(object value)
        {
            return (NAP)(value as NAP);
        }
    }
}
