/*
 * Resets the referenced DateTime to its default value, DateTime.MinValue.
 */
using System;

namespace A
{
    internal sealed class AVF
    {
        internal static void I(ref System.DateTime value)
        {
            value = new System.DateTime();
        }
    }
}
