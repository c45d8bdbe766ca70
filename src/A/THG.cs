/*
 * Returns an LVF array's element count as nuint; null throws.
 */
namespace A {
  internal static class THG {
    public static nuint I(LVF[] I) {
      return (uint)I.Length;
    }
  }
}
