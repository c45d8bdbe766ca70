/*
 * Returns the value as DBNull, or null for anything else.
 */
using System;

namespace A
{
    internal sealed class JQF
    {
        internal static System.DBNull I(System.Object value)
        {
            return value as System.DBNull;
        }
    }
}
