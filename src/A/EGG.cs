/*
 * Returns the object as YRF; a mismatch or a null argument gives null.
 */
namespace A {
  internal static class EGG {
    public static YRF I(object I) {
      return I as YRF;
    }
  }
}
