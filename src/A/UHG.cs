/*
 * Casts an object to JVF; an incompatible type throws InvalidCastException.
 */
namespace A {
  internal static class UHG {
    public static JVF I(object I) {
      return (JVF)I;
    }
  }
}
