/*
 * Joins all strings in order; string.Concat treats null elements as empty.
 */
namespace A {
  internal static class DIG {
    public static string I(string[] I) {
      return string.Concat(I);
    }
  }
}
