/*
 * Returns a QMF.FMF array's length as nuint; null input throws.
 */
namespace A {
  internal static class WEG {
    public static nuint I(QMF.FMF[] I) {
      return (uint)I.Length;
    }
  }
}
