using System;

namespace A
{
    /// <summary>
    /// Returns null when the value is not a CYJ, instead of throwing.
    /// </summary>
    internal sealed class DVF
    {
        internal static CYJ I(System.Object value)
        {
            return value as CYJ;
        }
    }
}
