/*
 * Returns the object as HJL, or null, whereas ZCG throws on a mismatch.
 */
namespace A {
  internal static class TCG {
    public static HJL I(object I) {
      return I as HJL;
    }
  }
}
