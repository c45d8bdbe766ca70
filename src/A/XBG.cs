/*
 * Returns the object as OKF, or null, whereas FBG throws on a mismatch.
 */
namespace A {
  internal static class XBG {
    public static OKF I(object I) {
      return I as OKF;
    }
  }
}
