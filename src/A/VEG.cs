/*
 * Returns a QMF.CMF array's length as nuint; an empty array gives 0.
 */
namespace A {
  internal static class VEG {
    public static nuint I(QMF.CMF[] I) {
      return (uint)I.Length;
    }
  }
}
