/*
 * Returns the element count of a JCF array as nuint.
 */
using System;

namespace A
{
    internal sealed class OOF
    {
        internal static nuint I(JCF[] array)
        {
            return (nuint)array.Length;
        }
    }
}
