/*
 * Allocates a string array whose elements all start as null.
 */
namespace A {
  internal static class XZF {
    public static string[] I(int I) {
      return new string[I];
    }
  }
}
