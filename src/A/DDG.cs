/*
 * Resets the referenced VQF variable to default(VQF), overwriting it in place.
 */
namespace A {
  internal static class DDG {
    public static void I(ref VQF I) {
      I = default(VQF);
    }
  }
}
