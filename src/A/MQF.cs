/*
 * Concatenates four strings in order; null arguments contribute nothing to the result.
 */
using System;

namespace A
{
    internal sealed class MQF
    {
        internal static System.String I(System.String first, System.String second, System.String third, System.String fourth)
        {
            return first + second + third + fourth;
        }
    }
}
