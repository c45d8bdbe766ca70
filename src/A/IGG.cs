/*
 * Casts an object to RVF; other types throw InvalidCastException.
 */
namespace A {
  internal static class IGG {
    public static RVF I(object I) {
      return (RVF)I;
    }
  }
}
