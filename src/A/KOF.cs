/*
 * Returns the value as IDisposable, or null if it does not implement it.
 */
using System;

namespace A
{
    internal sealed class KOF
    {
        internal static System.IDisposable I(System.Object value)
        {
            return value as System.IDisposable;
        }
    }
}
