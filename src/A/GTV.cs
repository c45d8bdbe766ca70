/*
 * Allocates a zero-filled int array of the given length; a negative length throws.
 */
namespace A
{
    internal sealed class GTV
    {
        internal static int[] I(int length)
        {
            return new int[length];
        }
    }
}
