/*
 * Converts an object to JLJ with as; EPF is the throwing variant.
 */
using System;

namespace A
{
    internal sealed class OPF
    {
        internal static JLJ I(System.Object value)
        {
            return value as JLJ;
        }
    }
}
