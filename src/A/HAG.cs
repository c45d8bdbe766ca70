/*
 * Allocates a zero-filled byte array; a negative size throws OverflowException.
 */
namespace A {
  internal static class HAG {
    public static byte[] I(int I) {
      return new byte[I];
    }
  }
}
