/*
 * Returns a DTB array's element count as nuint.
 */
namespace A {
  internal static class WCG {
    public static nuint I(DTB[] I) {
      return (uint)I.Length;
    }
  }
}
