/*
 * Resets the referenced DXF variable to default(DXF), overwriting it.
 */
namespace A {
  internal static class MIG {
    public static void I(ref DXF I) {
      I = default(DXF);
    }
  }
}
