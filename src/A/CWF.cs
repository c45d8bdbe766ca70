/*
 * Returns the length of a Metrics array as a native unsigned integer.
 */
using System;
using ZALRELIN.Device.IOS.Protocols.ATCCommands;

namespace A
{
    internal sealed class CWF
    {
        internal static nuint I(Metrics[] array)
        {
            return (nuint)array.Length;
        }
    }
}
