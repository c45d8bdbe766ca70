/*
 * Casts an object to OVF; a wrong type throws InvalidCastException.
 */
namespace A {
  internal static class XHG {
    public static OVF I(object I) {
      return (OVF)I;
    }
  }
}
