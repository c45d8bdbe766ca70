/*
 * Returns the runtime type handle of PPV, taken through typeof.
 */
namespace A
{
    using System;

    internal sealed class BGV
    {
        internal static RuntimeTypeHandle I()
        {
            return typeof(PPV).TypeHandle;
        }
    }
}
