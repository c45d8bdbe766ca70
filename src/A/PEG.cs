/*
 * Static BWF field shared program-wide; holds its default until set.
 */
namespace A {
  internal static class PEG {
    public static BWF I;
  }
}
