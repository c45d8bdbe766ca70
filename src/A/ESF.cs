/*
 * Returns the runtime type handle of FGF, obtained through typeof.
 */
using System;

namespace A
{
    internal sealed class ESF
    {
        internal static System.RuntimeTypeHandle I()
        {
            return typeof(FGF).TypeHandle;
        }
    }
}
