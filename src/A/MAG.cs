/*
 * Returns a YJF array's element count as nuint.
 */
namespace A {
  internal static class MAG {
    public static nuint I(YJF[] I) {
      return (uint)I.Length;
    }
  }
}
