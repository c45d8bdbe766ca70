/*
 * Returns the runtime type handle of the closed generic AirCommand<AssetMetrics> type.
 */
namespace A {
  internal static class MJG {
    public static System.RuntimeTypeHandle I() {
      return
      typeof(ZALRELIN.Device.IOS.Protocols.ATCCommands.AirCommand<ZALRELIN.Device.IOS.Protocols.ATCCommands.AssetMetrics>).TypeHandle;
    }
  }
}
