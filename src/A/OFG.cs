/*
 * Casts an object to JRF; any incompatible runtime type throws.
 */
namespace A {
  internal static class OFG {
    public static JRF I(object I) {
      return (JRF)I;
    }
  }
}
