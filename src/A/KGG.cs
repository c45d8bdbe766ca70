/*
 * Resets the referenced DateTime to default, which equals DateTime.MinValue.
 */
namespace A {
  internal static class KGG {
    public static void I(ref System.DateTime I) {
      I = default(System.DateTime);
    }
  }
}
