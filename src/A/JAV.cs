/*
 * Allocates a zero-filled byte array of the given length; a negative length throws.
 */
namespace A
{
    internal sealed class JAV
    {
        internal static byte[] I(int length)
        {
            return new byte[length];
        }
    }
}
