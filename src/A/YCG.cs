/*
 * Casts an object to AJL; an incompatible type throws InvalidCastException.
 */
namespace A {
  internal static class YCG {
    public static AJL I(object I) {
      return (AJL)I;
    }
  }
}
