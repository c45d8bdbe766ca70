/*
 * Returns the runtime type handle of WLF, obtained through typeof.
 */
using System;

namespace A
{
    internal sealed class LVF
    {
        internal static System.RuntimeTypeHandle I()
        {
            return typeof(WLF).TypeHandle;
        }
    }
}
