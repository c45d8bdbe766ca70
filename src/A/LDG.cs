/*
 * Returns the object as ACI, or null when it is not one.
 */
namespace A {
  internal static class LDG {
    public static ACI I(object I) {
      return I as ACI;
    }
  }
}
