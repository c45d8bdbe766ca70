/*
 * Converts an object to EGE using as; mismatches yield null.
 */
using System;
using ZALRELIN.Device.IOS;

namespace A
{
    internal sealed class ERF
    {
        internal static EGE I(System.Object value)
        {
            return value as EGE;
        }
    }
}
