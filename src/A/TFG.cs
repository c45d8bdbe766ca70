/*
 * Returns the object as BWF, or null, whereas JEG throws on a mismatch.
 */
namespace A {
  internal static class TFG {
    public static BWF I(object I) {
      return I as BWF;
    }
  }
}
