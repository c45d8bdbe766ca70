/*
 * Casts an object to YJF; an incompatible type throws InvalidCastException.
 */
namespace A {
  internal static class LAG {
    public static YJF I(object I) {
      return (YJF)I;
    }
  }
}
