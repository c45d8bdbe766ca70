/*
 * Casts an object to AirCommand<AssetMetrics>; any other runtime type throws InvalidCastException.
 */
namespace A {
  internal static class NJG {
    public static
      ZALRELIN.Device.IOS.Protocols.ATCCommands.AirCommand<ZALRELIN.Device.IOS.Protocols.ATCCommands.AssetMetrics>
      I(object I) {
      return (ZALRELIN.Device.IOS.Protocols.ATCCommands.AirCommand<ZALRELIN.Device.IOS.Protocols.ATCCommands.AssetMetrics>)I;
    }
  }
}
