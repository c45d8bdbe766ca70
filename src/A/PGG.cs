/*
 * Static EZM field that any code may read or replace.
 */
namespace A {
  internal static class PGG {
    public static EZM I;
  }
}
