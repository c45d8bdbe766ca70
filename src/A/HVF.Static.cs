/*
 * Static read-only string field; only this class's static initialization can assign it.
 */
namespace A {
  internal static class HVF {
    public static readonly string I;
  }
}
