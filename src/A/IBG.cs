/*
 * Returns the object as VYH, or null when the cast fails.
 */
namespace A {
  internal static class IBG {
    public static VYH I(object I) {
      return I as VYH;
    }
  }
}
