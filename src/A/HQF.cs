/*
 * Returns whether two DateTime values differ in ticks, ignoring their Kind.
 */
using System;

namespace A
{
    internal sealed class HQF
    {
        internal static bool I(System.DateTime left, System.DateTime right)
        {
            return left != right;
        }
    }
}
