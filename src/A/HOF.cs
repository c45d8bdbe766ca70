/*
 * Returns a string array's length as nuint; ZMF uses it for listings.
 */
using System;

namespace A
{
    internal sealed class HOF
    {
        internal static nuint I(System.String[] array)
        {
            return (nuint)array.Length;
        }
    }
}
