/*
 * Returns an object array's element count as nuint; null throws.
 */
namespace A {
  internal static class JHG {
    public static nuint I(object[] I) {
      return (uint)I.Length;
    }
  }
}
