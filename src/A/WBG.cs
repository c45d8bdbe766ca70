/*
 * Allocates an int array of all zeros; a negative size throws OverflowException.
 */
namespace A {
  internal static class WBG {
    public static int[] I(int I) {
      return new int[I];
    }
  }
}
