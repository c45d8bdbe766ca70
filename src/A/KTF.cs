/*
 * Converts an object to TXJ with as, yielding null otherwise.
 */
using System;
using ZALRELIN.SMS;

namespace A
{
    internal sealed class KTF
    {
        internal static TXJ I(System.Object value)
        {
            return value as TXJ;
        }
    }
}
