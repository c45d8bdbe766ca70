/*
 * Returns whether the left TimeSpan is strictly shorter than the right.
 */
using System;

namespace A
{
    internal sealed class BPF
    {
        internal static bool I(System.TimeSpan left, System.TimeSpan right)
        {
            return left < right;
        }
    }
}
