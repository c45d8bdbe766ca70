/*
 * Allocates a DXF array whose elements start at their default values.
 */
namespace A {
  internal static class UIG {
    public static DXF[] I(int I) {
      return new DXF[I];
    }
  }
}
