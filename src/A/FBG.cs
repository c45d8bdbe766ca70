/*
 * Casts an object to OKF; an incompatible type throws InvalidCastException.
 */
namespace A {
  internal static class FBG {
    public static OKF I(object I) {
      return (OKF)I;
    }
  }
}
