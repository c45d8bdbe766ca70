/*
 * Returns the object as TQK, or null on a mismatch or null input.
 */
namespace A {
  internal static class JAG {
    public static TQK I(object I) {
      return I as TQK;
    }
  }
}
