/*
 * Returns a JSF.BSF array's length as nuint; an empty array gives 0.
 */
namespace A {
  internal static class WGG {
    public static nuint I(JSF.BSF[] I) {
      return (uint)I.Length;
    }
  }
}
