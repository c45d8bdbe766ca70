/*
 * Clears a nullable DateTime passed by reference so it holds no value.
 */
using System;

namespace A
{
    internal sealed class HTV
    {
        internal static void I(ref DateTime? value)
        {
            value = new DateTime?();
        }
    }
}
