/*
 * Returns the length of a ZSF array as nuint; e.g. 3 elements gives 3.
 */
namespace A {
  internal static class DHG {
    public static nuint I(ZSF[] I) {
      return (uint)I.Length;
    }
  }
}
