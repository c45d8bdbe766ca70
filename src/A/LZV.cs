/*
 * Returns the runtime type handle of HVV, taken through typeof.
 */
namespace A
{
    using System;

    internal sealed class LZV
    {
        internal static RuntimeTypeHandle I()
        {
            return typeof(HVV).TypeHandle;
        }
    }
}
