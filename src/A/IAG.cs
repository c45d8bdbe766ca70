/*
 * Static RQK field, shared by all callers; starts at its default value.
 */
namespace A {
  internal static class IAG {
    public static RQK I;
  }
}
