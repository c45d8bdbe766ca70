/*
 * Allocates an RXF array whose elements start at their default values.
 */
namespace A {
  internal static class ZHG {
    public static RXF[] I(int I) {
      return new RXF[I];
    }
  }
}
