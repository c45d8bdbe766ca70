/*
 * Casts an object to BWF, throwing instead of returning null on a mismatch.
 */
namespace A {
  internal static class JEG {
    public static BWF I(object I) {
      return (BWF)I;
    }
  }
}
