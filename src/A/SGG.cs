/*
 * Returns the object as OJL, or null on a mismatch.
 */
namespace A {
  internal static class SGG {
    public static OJL I(object I) {
      return I as OJL;
    }
  }
}
