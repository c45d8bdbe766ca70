/*
 * Resets a URV variable passed by reference to its default value.
 */
namespace A
{
    internal sealed class SKV
    {
        internal static void I(ref URV target)
        {
            target = default(URV);
        }
    }
}
