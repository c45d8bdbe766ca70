/*
 * Static TVF field that all callers share; it holds the default until set.
 */
namespace A {
  internal static class GGG {
    public static TVF I;
  }
}
