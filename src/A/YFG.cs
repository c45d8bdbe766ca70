/*
 * Returns a TVF array's length as nuint; an empty array gives 0.
 */
namespace A {
  internal static class YFG {
    public static nuint I(TVF[] I) {
      return (uint)I.Length;
    }
  }
}
