/*
 * Casts an object to EPF; objects that do not implement it throw InvalidCastException.
 */
namespace A {
  internal static class GEG {
    public static EPF I(object I) {
      return (EPF)I;
    }
  }
}
