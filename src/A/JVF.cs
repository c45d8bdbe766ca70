/*
 * Returns the runtime type handle of VLF, obtained through typeof.
 */
using System;

namespace A
{
    internal sealed class JVF
    {
        internal static System.RuntimeTypeHandle I()
        {
            return typeof(VLF).TypeHandle;
        }
    }
}
