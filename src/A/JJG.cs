/*
 * Returns the length of a YXF array as nuint; empty gives 0.
 */
namespace A {
  internal static class JJG {
    public static nuint I(YXF[] I) {
      return (uint)I.Length;
    }
  }
}
