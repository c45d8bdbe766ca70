/*
 * Returns the runtime type handle of AFF, obtained through typeof.
 */
using System;

namespace A
{
    internal sealed class ARF
    {
        internal static System.RuntimeTypeHandle I()
        {
            return typeof(AFF).TypeHandle;
        }
    }
}
