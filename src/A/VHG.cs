/*
 * Returns a QVF array's length as nuint; null throws.
 */
namespace A {
  internal static class VHG {
    public static nuint I(QVF[] I) {
      return (uint)I.Length;
    }
  }
}
