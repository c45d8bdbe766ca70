/*
 * Returns an MOF array's element count as nuint.
 */
namespace A {
  internal static class RDG {
    public static nuint I(MOF[] I) {
      return (uint)I.Length;
    }
  }
}
