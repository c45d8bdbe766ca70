/*
 * Returns the length of a FileInfo array as a native unsigned integer.
 */
namespace A
{
    internal sealed class ASF
    {
        internal static nuint I(System.IO.FileInfo[] array)
        {
            return (nuint)array.Length;
        }
    }
}
