/*
 * Casts an object to XSF; a wrong type throws InvalidCastException.
 */
namespace A {
  internal static class FHG {
    public static XSF I(object I) {
      return (XSF)I;
    }
  }
}
