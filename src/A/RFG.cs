/*
 * Returns the length of an MRF array as nuint; null input throws.
 */
namespace A {
  internal static class RFG {
    public static nuint I(MRF[] I) {
      return (uint)I.Length;
    }
  }
}
