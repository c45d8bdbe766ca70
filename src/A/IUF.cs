/*
 * Returns the element count of an FKF array as nuint.
 */
using System;

namespace A
{
    internal sealed class IUF
    {
        internal static nuint I(FKF[] array)
        {
            return (nuint)array.Length;
        }
    }
}
