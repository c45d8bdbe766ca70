/*
 * Returns a byte array's length as nuint; e.g. new byte[16] gives 16.
 */
namespace A {
  internal static class FAG {
    public static nuint I(byte[] I) {
      return (uint)I.Length;
    }
  }
}
