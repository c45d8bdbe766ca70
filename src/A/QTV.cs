/*
 * Tests whether the first TimeSpan is strictly shorter than the second.
 */
using System;

namespace A
{
    internal sealed class QTV
    {
        internal static bool I(TimeSpan left, TimeSpan right)
        {
            return (left < right);
        }
    }
}
