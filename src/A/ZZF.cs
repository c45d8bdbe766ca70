/*
 * Ordinal string equality; two nulls are equal, and null never equals empty.
 */
namespace A {
  internal static class ZZF {
    public static bool I(string I, string Z) {
      return I == Z;
    }
  }
}
