/*
 * Returns the object as AXF, or null on a type mismatch.
 */
namespace A {
  internal static class ZDG {
    public static AXF I(object I) {
      return I as AXF;
    }
  }
}
