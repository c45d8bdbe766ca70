/*
 * Returns the runtime type handle of WOV, taken through typeof.
 */
namespace A
{
    using System;

    internal sealed class DZV
    {
        internal static RuntimeTypeHandle I()
        {
            return typeof(WOV).TypeHandle;
        }
    }
}
