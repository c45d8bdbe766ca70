/*
 * Converts an object to WYD with as, yielding null otherwise.
 */
using System;
using ZALRELIN.Sync.Calendars;

namespace A
{
    internal sealed class IRF
    {
        internal static WYD I(System.Object value)
        {
            return value as WYD;
        }
    }
}
