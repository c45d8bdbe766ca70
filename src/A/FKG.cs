/*
 * Returns the length of a VYF array as nuint; an empty array gives 0.
 */
namespace A {
  internal static class FKG {
    public static nuint I(VYF[] I) {
      return (uint)I.Length;
    }
  }
}
