using System;

namespace A
{
     sealed class WFV
    {
        /// <summary>
        /// Returns the handle of the closed generic type AirCommand&lt;AssetMetrics&gt;, not the
        /// open generic definition.
        /// </summary>
        internal static RuntimeTypeHandle I()
        {
            return typeof(global::ZALRELIN.Device.IOS.Protocols.ATCCommands.AirCommand<global::ZALRELIN.Device.IOS.Protocols.ATCCommands.AssetMetrics>).TypeHandle;
        }
    }
}
