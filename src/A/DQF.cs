using System;
using ZALRELIN.Sync.Music;

namespace A
{
    /// <summary>
    /// Direct cast to SDF. A value of another type throws InvalidCastException.
    /// </summary>
    internal sealed class DQF
    {
        internal static SDF I(System.Object value)
        {
            return (SDF)value;
        }
    }
}
