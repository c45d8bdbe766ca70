/*
 * Returns a DXF array's length as nuint; null throws.
 */
namespace A {
  internal static class SIG {
    public static nuint I(DXF[] I) {
      return (uint)I.Length;
    }
  }
}
