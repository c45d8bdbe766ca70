/*
 * Casts an object to VNF; any incompatible type throws.
 */
namespace A {
  internal static class IDG {
    public static VNF I(object I) {
      return (VNF)I;
    }
  }
}
