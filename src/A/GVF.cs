/*
 * Compares two BLF values by delegating to the static BLF.Z method.
 */
namespace A
{
    internal sealed class GVF
    {
        internal static bool I(BLF left, BLF right)
        {
            return BLF.Z(left, right);
        }
    }
}
