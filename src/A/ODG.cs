/*
 * Returns a KOF array's length as nuint; null throws.
 */
namespace A {
  internal static class ODG {
    public static nuint I(KOF[] I) {
      return (uint)I.Length;
    }
  }
}
