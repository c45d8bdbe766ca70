/*
 * Subtracts right from left and returns the difference as a TimeSpan.
 */
using System;

namespace A
{
    internal sealed class APF
    {
        internal static System.TimeSpan I(System.DateTime left, System.DateTime right)
        {
            return left - right;
        }
    }
}
