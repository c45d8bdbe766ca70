/*
 * Returns the object as OWH, or null for any other type.
 */
namespace A {
  internal static class RJG {
    public static OWH I(object I) {
      return I as OWH;
    }
  }
}
