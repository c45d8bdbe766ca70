/*
 * Forwards two BRV values to BRV.DL and returns whatever it produces.
 */
namespace A
{
    internal sealed class DKV
    {
        internal static BRV I(BRV left, BRV right)
        {
            return BRV.DL(left, right);
        }
    }
}
