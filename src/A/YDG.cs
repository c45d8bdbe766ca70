/*
 * Casts an object to MRF; any other runtime type throws.
 */
namespace A {
  internal static class YDG {
    public static MRF I(object I) {
      return (MRF)I;
    }
  }
}
