/*
 * Casts an object to RMF; other runtime types throw InvalidCastException.
 */
namespace A {
  internal static class HCG {
    public static RMF I(object I) {
      return (RMF)I;
    }
  }
}
