/*
 * Casts a value to DJV using as, so a mismatch yields null.
 */
namespace A
{
    internal sealed class OFV
    {
        internal static DJV I(object value)
        {
            return (DJV)(value as DJV);
        }
    }
}
