/*
 * Reports an AYF array's element count as nuint; null arrays throw.
 */
namespace A {
  internal static class DJG {
    public static nuint I(AYF[] I) {
      return (uint)I.Length;
    }
  }
}
