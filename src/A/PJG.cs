/*
 * Returns a Metrics array's length as nuint; null input throws.
 */
namespace A {
  internal static class PJG {
    public static nuint I(ZALRELIN.Device.IOS.Protocols.ATCCommands.Metrics[] I) {
      return (uint)I.Length;
    }
  }
}
