/*
 * Returns the object as ZRF, or null on a type mismatch.
 */
namespace A {
  internal static class FGG {
    public static ZRF I(object I) {
      return I as ZRF;
    }
  }
}
