/*
 * Resets a BTP variable passed by reference to its default value.
 */
namespace A
{
    internal sealed class LFV
    {
        internal static void I(ref BTP target)
        {
            target = default(BTP);
        }
    }
}
