/*
 * Casts an object to YQF; an incompatible type throws InvalidCastException.
 */
namespace A {
  internal static class NFG {
    public static YQF I(object I) {
      return (YQF)I;
    }
  }
}
