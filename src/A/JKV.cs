/*
 * Returns the runtime type handle of DMV, taken through typeof.
 */
namespace A
{
    using System;

    internal sealed class JKV
    {
        internal static RuntimeTypeHandle I()
        {
            return typeof(DMV).TypeHandle;
        }
    }
}
