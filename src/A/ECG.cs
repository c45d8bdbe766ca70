/*
 * Shared static string field; it stays null until some code assigns it.
 */
namespace A {
  internal static class ECG {
    public static string I;
  }
}
