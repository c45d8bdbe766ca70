/*
 * Casts an object to QVF; a mismatch throws InvalidCastException.
 */
namespace A {
  internal static class WHG {
    public static QVF I(object I) {
      return (QVF)I;
    }
  }
}
