/*
 * Shared static long array; null until some code assigns one.
 */
namespace A {
  internal static class CDG {
    public static long[] I;
  }
}
