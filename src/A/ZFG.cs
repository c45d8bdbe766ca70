/*
 * Returns an APF array's element count as nuint; null input throws.
 */
namespace A {
  internal static class ZFG {
    public static nuint I(APF[] I) {
      return (uint)I.Length;
    }
  }
}
