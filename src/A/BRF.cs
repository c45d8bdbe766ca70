/*
 * Returns the runtime type handle of PEF, obtained through typeof.
 */
using System;

namespace A
{
    internal sealed class BRF
    {
        internal static System.RuntimeTypeHandle I()
        {
            return typeof(PEF).TypeHandle;
        }
    }
}
