/*
 * Allocates a zero-filled long array of the given length; a negative length throws.
 */
namespace A
{
    internal sealed class OGV
    {
        internal static long[] I(int length)
        {
            return new long[length];
        }
    }
}
