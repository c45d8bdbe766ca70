/*
 * Concatenates three strings; null arguments are treated as empty strings.
 */
using System;

namespace A
{
    internal sealed class COF
    {
        internal static System.String I(System.String first, System.String second, System.String third)
        {
            return first + second + third;
        }
    }
}
