/*
 * Returns the object as JXF, or null when it is another type.
 */
namespace A {
  internal static class DGG {
    public static JXF I(object I) {
      return I as JXF;
    }
  }
}
