/*
 * Static EQF field that any code can read or replace; starts at its default value.
 */
namespace A {
  internal static class AIG
  {
    public static EQF I;
  }
}
