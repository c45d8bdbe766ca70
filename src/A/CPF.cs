/*
 * Concatenates two strings, treating a null argument as empty.
 */
using System;

namespace A
{
    internal sealed class CPF
    {
        internal static System.String I(System.String first, System.String second)
        {
            return first + second;
        }
    }
}
