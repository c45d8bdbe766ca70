/*
 * Returns the object as GNB, or null when the cast fails.
 */
namespace A {
  internal static class KEG {
    public static GNB I(object I) {
      return I as GNB;
    }
  }
}
