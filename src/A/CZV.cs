/*
 * Allocates a zero-filled uint array of the given length; a negative length throws.
 */
namespace A
{
    internal sealed class CZV
    {
        internal static uint[] I(int length)
        {
            return new uint[length];
        }
    }
}
