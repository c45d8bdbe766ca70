/*
 * Casts an object to EEI; unlike FJG, a mismatch throws instead of returning null.
 */
namespace A {
  internal static class OHG {
    public static EEI I(object I) {
      return (EEI)I;
    }
  }
}
