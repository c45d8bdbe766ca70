/*
 * Casts an object to VYF; a mismatched type throws InvalidCastException.
 */
namespace A {
  internal static class GKG {
    public static VYF I(object I) {
      return (VYF)I;
    }
  }
}
