/*
 * Converts an object to HHF with as, giving null on mismatch.
 */
using System;

namespace A
{
    internal sealed class ATF
    {
        internal static HHF I(System.Object value)
        {
            return value as HHF;
        }
    }
}
