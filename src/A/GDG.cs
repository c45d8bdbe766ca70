/*
 * Static QSK field shared program-wide; starts at QSK's default value.
 */
namespace A {
  internal static class GDG {
    public static QSK I;
  }
}
