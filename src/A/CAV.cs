/*
 * Tests two DateTime values for equality; == compares ticks and ignores Kind.
 */
using System;

namespace A
{
    internal sealed class CAV
    {
        internal static bool I(DateTime left, DateTime right)
        {
            return (left == right);
        }
    }
}
