/*
 * Returns whether the left DateTime is later than the right, compared by ticks.
 */
using System;

namespace A
{
    internal sealed class QPF
    {
        internal static bool I(System.DateTime left, System.DateTime right)
        {
            return left > right;
        }
    }
}
