/*
 * Converts an object to OMF with as, yielding null otherwise.
 */
using System;

namespace A
{
    internal sealed class EUF
    {
        internal static OMF I(System.Object value)
        {
            return value as OMF;
        }
    }
}
