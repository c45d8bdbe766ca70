/*
 * Returns the length of an RMF array as nuint; null input throws.
 */
namespace A {
  internal static class ICG {
    public static nuint I(RMF[] I) {
      return (uint)I.Length;
    }
  }
}
