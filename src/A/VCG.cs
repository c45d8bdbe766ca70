/*
 * Casts an object to GNF; a type mismatch throws InvalidCastException.
 */
namespace A {
  internal static class VCG {
    public static GNF I(object I) {
      return (GNF)I;
    }
  }
}
