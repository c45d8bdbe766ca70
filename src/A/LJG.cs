/*
 * Resets the referenced JEI variable to default(JEI) in place.
 */
namespace A {
  internal static class LJG {
    public static void I(ref JEI I) {
      I = default(JEI);
    }
  }
}
