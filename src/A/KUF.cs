/*
 * Returns the element count of a KKF array as nuint.
 */
using System;

namespace A
{
    internal sealed class KUF
    {
        internal static nuint I(KKF[] array)
        {
            return (nuint)array.Length;
        }
    }
}
