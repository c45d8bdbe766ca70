/*
 * Returns the object as LKF, or null when the cast fails.
 */
namespace A {
  internal static class YBG {
    public static LKF I(object I) {
      return I as LKF;
    }
  }
}
