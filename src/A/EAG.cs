/*
 * Casts an object to EventHandler; null stays null, others must match.
 */
namespace A {
  internal static class EAG {
    public static System.EventHandler I(object I) {
      return (System.EventHandler)I;
    }
  }
}
