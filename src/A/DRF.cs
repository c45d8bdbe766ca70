using System;
using ZALRELIN.Sync.Music;

namespace A
{
    /// <summary>
    /// Direct cast to VKF. A value of another type throws InvalidCastException.
    /// </summary>
    internal sealed class DRF
    {
        internal static VKF I(System.Object value)
        {
            return (VKF)value;
        }
    }
}
