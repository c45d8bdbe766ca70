/*
 * Resets a DateTime passed by reference to default, which is DateTime.MinValue.
 */
using System;

namespace A
{
    internal sealed class QKV
    {
        internal static void I(ref DateTime value)
        {
            value = new DateTime();
        }
    }
}
