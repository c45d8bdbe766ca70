/*
 * Returns the object as EEI, or null when the cast fails.
 */
namespace A {
  internal static class FJG {
    public static EEI I(object I) {
      return I as EEI;
    }
  }
}
