/*
 * Returns the object as SYH, or null when it is not one.
 */
namespace A {
  internal static class GBG {
    public static SYH I(object I) {
      return I as SYH;
    }
  }
}
