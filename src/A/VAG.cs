/*
 * Allocates a char array filled with '\0'; a negative size throws OverflowException.
 */
namespace A {
  internal static class VAG {
    public static char[] I(int I) {
      return new char[I];
    }
  }
}
