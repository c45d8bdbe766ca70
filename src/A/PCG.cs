/*
 * Static ZKK field shared across callers; starts at its default value.
 */
namespace A {
  internal static class PCG {
    public static ZKK I;
  }
}
