/*
 * Returns the element count of a JMH array as nuint.
 */
using System;

namespace A
{
    internal sealed class QQF
    {
        internal static nuint I(JMH[] array)
        {
            return (nuint)array.Length;
        }
    }
}
