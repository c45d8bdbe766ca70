/*
 * Returns the length of a KVF array as nuint; empty gives 0.
 */
namespace A {
  internal static class RHG {
    public static nuint I(KVF[] I) {
      return (uint)I.Length;
    }
  }
}
