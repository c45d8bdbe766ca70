/*
 * Casts an object to LVF; a wrong type throws InvalidCastException.
 */
namespace A {
  internal static class SHG {
    public static LVF I(object I) {
      return (LVF)I;
    }
  }
}
