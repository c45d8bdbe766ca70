/*
 * Casts an object to byte[]; null stays null, other types throw.
 */
namespace A {
  internal static class NCG {
    public static byte[] I(object I) {
      return (byte[])I;
    }
  }
}
