/*
 * Casts an object to PKF; a wrong type throws InvalidCastException.
 */
namespace A {
  internal static class JBG {
    public static PKF I(object I) {
      return (PKF)I;
    }
  }
}
