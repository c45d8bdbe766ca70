/*
 * Casts an object to RYF, throwing InvalidCastException on a type mismatch.
 */
namespace A {
  internal static class DKG {
    public static RYF I(object I) {
      return (RYF)I;
    }
  }
}
