/*
 * Returns true when the two strings differ under ordinal, null-aware comparison.
 */
using System;

namespace A
{
    internal sealed class CRF
    {
        internal static bool I(System.String left, System.String right)
        {
            return left != right;
        }
    }
}
