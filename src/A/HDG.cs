/*
 * Static UNF field shared across the program; starts at its default value.
 */
namespace A {
  internal static class HDG {
    public static UNF I;
    }
}
