/*
 * Returns the runtime type handle of URV, taken through typeof.
 */
using System;
using ZALRELIN.Device;

namespace A
{
    internal sealed class RKV
    {
        internal static RuntimeTypeHandle I()
        {
            return typeof(URV).TypeHandle;
        }
    }
}
