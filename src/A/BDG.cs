/*
 * Static YQF field shared program-wide; it holds YQF's default until assigned.
 */
namespace A {
  internal static class BDG {
    public static YQF I;
  }
}
