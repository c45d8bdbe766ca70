/*
 * Returns the object as PIL, or null when the cast fails.
 */
namespace A {
  internal static class RGG {
    public static PIL I(object I) {
      return I as PIL;
    }
  }
}
