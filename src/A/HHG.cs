/*
 * Casts an object to YXF; a mismatch throws InvalidCastException.
 */
namespace A {
  internal static class HHG {
    public static YXF I(object I) {
      return (YXF)I;
    }
  }
}
