/*
 * Returns the element count of a VLF array as nuint.
 */
using System;

namespace A
{
    internal sealed class KVF
    {
        internal static nuint I(VLF[] array)
        {
            return (nuint)array.Length;
        }
    }
}
