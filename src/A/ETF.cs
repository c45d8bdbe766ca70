/*
 * Converts an object to EJH with as, yielding null otherwise.
 */
using System;

namespace A
{
    internal sealed class ETF
    {
        internal static EJH I(System.Object value)
        {
            return value as EJH;
        }
    }
}
