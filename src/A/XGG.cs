/*
 * Returns the object as LSF, or null for any other type.
 */
namespace A {
  internal static class XGG {
    public static LSF I(object I) {
      return I as LSF;
    }
  }
}
