/*
 * Concatenates the ToString results of both objects; null counts as empty.
 */
namespace A {
  internal static class JIG {
    public static string I(object I, object Z) {
      return string.Concat(I, Z);
    }
  }
}
