/*
 * Static TQK field shared program-wide; it starts at the default value.
 */
namespace A {
  internal static class KDG {
    public static TQK I;
  }
}
