/*
 * Casts an object to APF; an incompatible type throws InvalidCastException.
 */
namespace A {
  internal static class DEG {
    public static APF I(object I) {
      return (APF)I;
    }
  }
}
