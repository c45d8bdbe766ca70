/*
 * Converts an object to THF with as, yielding null otherwise.
 */
using System;

namespace A
{
    internal sealed class QTF
    {
        internal static THF I(System.Object value)
        {
            return value as THF;
        }
    }
}
