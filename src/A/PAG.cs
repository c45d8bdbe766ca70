/*
 * Shared static string array; null until some code assigns one.
 */
namespace A {
  internal static class PAG {
    public static string[] I;
  }
}
