/*
 * Returns the object as YXF, or null instead of throwing like HHG.
 */
namespace A {
  internal static class PHG {
    public static YXF I(object I) {
      return I as YXF;
    }
  }
}
