/*
 * Returns the object as VQK, or null when it is another type.
 */
namespace A {
  internal static class UAG {
    public static VQK I(object I) {
      return I as VQK;
    }
  }
}
