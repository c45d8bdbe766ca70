/*
 * Returns the length of a JAE array as nuint; null input throws.
 */
namespace A {
  internal static class LEG {
    public static nuint I(JAE[] I) {
      return (uint)I.Length;
    }
  }
}
