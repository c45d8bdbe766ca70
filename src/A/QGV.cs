/*
 * Returns the runtime type handle of DPV, taken through typeof.
 */
using System;

namespace A
{
    internal sealed class QGV
    {
        internal static RuntimeTypeHandle I()
        {
            return typeof(DPV).TypeHandle;
        }
    }
}
