/*
 * Returns the object as VVD, or null when the cast fails.
 */
namespace A {
  internal static class NEG {
    public static VVD I(object I) {
      return I as VVD;
    }
  }
}
