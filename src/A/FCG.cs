/*
 * Casts an object to QMF; any other runtime type throws.
 */
namespace A {
  internal static class FCG {
    public static QMF I(object I) {
      return (QMF)I;
    }
  }
}
