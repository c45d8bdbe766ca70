/*
 * Allocates a Metrics array of the requested size, filled with default elements.
 */
namespace A {
  internal static class OJG {
    public static ZALRELIN.Device.IOS.Protocols.ATCCommands.Metrics[] I
      (int I) {
      return new ZALRELIN.Device.IOS.Protocols.ATCCommands.Metrics[I];
    }
  }
}
