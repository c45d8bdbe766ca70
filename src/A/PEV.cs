/*
 * Casts a value to ZMV using as, so a mismatch yields null.
 */
namespace A
{
    internal sealed class PEV
    {
        internal static ZMV I(object value)
        {
            return (ZMV)(value as ZMV);
        }
    }
}
