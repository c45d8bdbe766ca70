/*
 * Converts an object to VKF with as; DRF is the throwing variant.
 */
using System;

namespace A
{
    internal sealed class OSF
    {
        internal static VKF I(System.Object value)
        {
            return value as VKF;
        }
    }
}
