/*
 * Allocates an object array whose elements all start as null.
 */
namespace A {
  internal static class LBG {
    public static object[] I(int I) {
      return new object[I];
    }
  }
}
