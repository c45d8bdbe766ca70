/*
 * Returns a JRF array's length as nuint; an empty array gives 0.
 */
namespace A {
  internal static class QFG {
    public static nuint I(JRF[] I) {
      return (uint)I.Length;
    }
  }
}
