/*
 * Casts an object to MXF; any other runtime type throws.
 */
namespace A {
  internal static class WFG {
    public static MXF I(object I) {
      return (MXF)I;
    }
  }
}
