/*
 * Shared static byte array; null until some code assigns one.
 */
namespace A {
  internal static class MGG {
    public static byte[] I;
  }
}
