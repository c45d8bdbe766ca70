/*
 * Returns a DirectoryInfo array's length as nuint; a null array throws.
 */
using System;
using System.IO;

namespace A
{
    internal sealed class LGV
    {
        internal static nuint I(DirectoryInfo[] items)
        {
            return (nuint) items.Length;
        }
    }
}
