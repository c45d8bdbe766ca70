/*
 * Allocates a string array of the given length, with every element null.
 */
namespace A
{
    internal sealed class LAV
    {
        internal static string[] I(int length)
        {
            return new string[length];
        }
    }
}
