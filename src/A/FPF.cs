/*
 * Casts an object to ILJ; unlike JOF, a mismatch throws.
 */
using System;

namespace A
{
    internal sealed class FPF
    {
        internal static ILJ I(global::System.Object value)
        {
            return (ILJ)value;
        }
    }
}
