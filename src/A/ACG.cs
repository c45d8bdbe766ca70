/*
 * Static PZH field shared across the program; starts at PZH's default value.
 */
namespace A {
  internal static class ACG {
    public static PZH I;
  }
}
