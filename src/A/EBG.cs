/*
 * Returns the length of an OKF array as nuint; an empty array gives 0.
 */
namespace A {
  internal static class EBG {
    public static nuint I(OKF[] I) {
      return (uint)I.Length;
    }
  }
}
