/*
 * Returns the element count of an EKF array as nuint.
 */
using System;

namespace A
{
    internal sealed class GUF
    {
        internal static nuint I(EKF[] array)
        {
            return (nuint)array.Length;
        }
    }
}
