/*
 * Casts an object to JOF; an incompatible type throws InvalidCastException.
 */
namespace A {
  internal static class QDG {
    public static JOF I(object I) {
      return (JOF)I;
    }
  }
}
