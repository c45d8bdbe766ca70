/*
 * Returns the object as RQK, or null when it has another type.
 */
namespace A {
  internal static class KAG {
    public static RQK I(object I) {
      return I as RQK;
    }
  }
}
