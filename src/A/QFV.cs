/*
 * Casts a value directly to AirCommand<AssetMetrics>, throwing InvalidCastException when the type
 * differs.
 */
namespace A
{
    using ZALRELIN.Device.IOS.Protocols.ATCCommands;

    internal sealed class QFV
    {
        internal static AirCommand<AssetMetrics> I(object value)
        {
            return (AirCommand<AssetMetrics>) value;
        }
    }
}
