/*
 * Casts a value directly to a byte array, throwing on mismatch.
 */
namespace A
{
    internal sealed class MHV
    {
        internal static byte[] I(object value)
        {
            return (byte[])value;
        }
    }
}
