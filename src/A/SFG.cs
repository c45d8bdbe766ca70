/*
 * Returns the object as FCI, or null when it is not one.
 */
namespace A {
  internal static class SFG {
    public static FCI I(object I) {
      return I as FCI;
    }
  }
}
