/*
 * Casts an object to IOF; unlike WDG, a mismatch throws.
 */
namespace A {
  internal static class NDG {
    public static IOF I(object I) {
      return (IOF)I;
    }
  }
}
