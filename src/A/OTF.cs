/*
 * Returns whether the left Version is greater than or equal to the right.
 */
using System;

namespace A
{
    internal sealed class OTF
    {
        internal static bool I(global::System.Version left, global::System.Version right)
        {
            return left >= right;
        }
    }
}
