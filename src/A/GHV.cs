/*
 * Resets a BPV variable passed by reference to its default value.
 */
namespace A
{
    internal sealed class GHV
    {
        internal static void I(ref BPV target)
        {
            target = default(BPV);
        }
    }
}
