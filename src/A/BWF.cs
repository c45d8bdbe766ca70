/*
 * Allocates a new Metrics array of the given length; a negative length throws.
 */
using System;
using ZALRELIN.Device.IOS.Protocols.ATCCommands;

namespace A
{
    internal sealed class BWF
    {
        internal static Metrics[] I(System.Int32 length)
        {
            return new Metrics[length];
        }
    }
}
