/*
 * Returns the number of elements in an IMF array as nuint.
 */
namespace A
{
    internal sealed class CTF
    {
        internal static nuint I(IMF[] array)
        {
            return (nuint)array.Length;
        }
    }
}
