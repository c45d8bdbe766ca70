using System;

namespace A
{
    /// <summary>
    /// Returns the runtime type handle of YFF; no instance is needed.
    /// </summary>
    internal sealed class DSF
    {
        internal static System.RuntimeTypeHandle I()
        {
            return typeof(YFF).TypeHandle;
        }
    }
}
