/*
 * Allocates a zero-filled char array of the given length; a negative length throws.
 */
namespace A
{
    internal sealed class SAV
    {
        internal static char[] I(int length)
        {
            return new char[length];
        }
    }
}
