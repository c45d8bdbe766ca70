/*
 * Returns a QMF.BMF array's length as nuint; null throws.
 */
namespace A {
  internal static class YEG {
    public static nuint I(QMF.BMF[] I) {
      return (uint)I.Length;
    }
  }
}
