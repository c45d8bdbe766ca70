/*
 * Allocates a long array of all zeros; a negative size throws OverflowException.
 */
namespace A {
  internal static class KFG {
    public static long[] I(int I) {
      return new long[I];
    }
  }
}
