/*
 * Casts an object to SKF; a mismatched type throws InvalidCastException.
 */
namespace A {
  internal static class KBG {
    public static SKF I(object I) {
      return (SKF)I;
    }
  }
}
