/*
 * Returns the object as IOF, or null when the cast fails.
 */
namespace A {
  internal static class WDG {
    public static IOF I(object I) {
      return I as IOF;
    }
  }
}
