/*
 * Converts a value to a byte array using as, giving null on mismatch.
 */
namespace A
{
    internal sealed class AYV
    {
        internal static byte[] I(object value)
        {
            return (byte[])(value as byte[]);
        }
    }
}
