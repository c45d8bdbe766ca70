/*
 * Casts an object to string; null stays null, non-strings throw.
 */
namespace A {
  internal static class PFG {
    public static string I(object I) {
      return (string)I;
    }
  }
}
