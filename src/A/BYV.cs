/*
 * Casts a value to VNP using as, so a mismatch yields null.
 */
namespace A
{
    internal sealed class BYV
    {
        internal static VNP I(object value)
        {
            return (VNP)(value as VNP);
        }
    }
}
