/*
 * Returns an XXF array's length as nuint; Length is never negative.
 */
namespace A {
  internal static class EJG {
    public static nuint I(XXF[] I) {
      return (uint)I.Length;
    }
  }
}
