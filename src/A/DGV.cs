/*
 * Returns a FileInfo array's length as nuint; a null array throws.
 */
using System.IO;

namespace A
{
    internal sealed class DGV
    {
        internal static nuint I(FileInfo[] items)
        {
            return (nuint)items.Length;
        }
    }
}
