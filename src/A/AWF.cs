/*
 * Casts an object to AirCommand of AssetMetrics, throwing InvalidCastException on incompatible
 * values.
 */
using System;
using ZALRELIN.Device.IOS.Protocols.ATCCommands;

namespace A
{
    internal sealed class AWF
    {
        internal static AirCommand<AssetMetrics> I(System.Object value)
        {
            return (AirCommand<AssetMetrics>)value;
        }
    }
}
