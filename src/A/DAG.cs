/*
 * Static RNF field shared across callers; starts at its default value.
 */
namespace A {
  internal static class DAG {
    public static RNF I;
  }
}
