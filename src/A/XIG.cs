/*
 * Returns the object as LCI, or null when it is not one.
 */
namespace A {
  internal static class XIG {
    public static LCI I(object I) {
      return I as LCI;
    }
  }
}
