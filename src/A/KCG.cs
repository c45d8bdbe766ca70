/*
 * Casts an object to SMF; any incompatible runtime type throws.
 */
namespace A {
  internal static class KCG {
    public static SMF I(object I) {
      return (SMF)I;
    }
  }
}
