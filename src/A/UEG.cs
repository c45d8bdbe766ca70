/*
 * Returns a QMF.DMF array's length as nuint; null input throws.
 */
namespace A {
  internal static class UEG {
    public static nuint I(QMF.DMF[] I) {
      return (uint)I.Length;
    }
  }
}
