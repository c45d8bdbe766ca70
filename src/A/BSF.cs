/*
 * Returns the number of elements in a DirectoryInfo array as nuint.
 */
using System;

namespace A
{
    internal sealed class BSF
    {
        internal static nuint I(System.IO.DirectoryInfo[] array)
        {
            return (nuint)array.Length;
        }
    }
}
