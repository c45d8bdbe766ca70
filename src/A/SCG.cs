/*
 * Ordinal string inequality; two nulls are equal, so it returns false for them.
 */
namespace A {
  internal static class SCG {
    public static bool I(string I, string Z) {
      return I != Z;
    }
  }
}
