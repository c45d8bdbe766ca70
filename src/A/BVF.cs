/*
 * Casts an object to GLJ; incompatible values throw, unlike in NOF.
 */
using System;

namespace A
{
    internal sealed class BVF
    {
        internal static GLJ I(System.Object value)
        {
            return (GLJ)value;
        }
    }
}
