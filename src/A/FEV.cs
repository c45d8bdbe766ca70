/*
 * Passes two BRV values to BRV.I and returns its boolean result.
 */
namespace A
{
    internal sealed class FEV
    {
        internal static bool I(BRV left, BRV right)
        {
            return BRV.I(left, right);
        }
    }
}
