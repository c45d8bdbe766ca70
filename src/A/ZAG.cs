/*
 * Concatenates two strings; a null operand is treated as an empty string.
 */
namespace A {
  internal static class ZAG {
    public static string I(string I, string Z) {
      return I + Z;
    }
  }
}
