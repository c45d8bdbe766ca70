/*
 * Returns a QMF array's element count as nuint; null throws.
 */
namespace A {
  internal static class GCG {
    public static nuint I(QMF[] I) {
      return (uint)I.Length;
    }
  }
}
