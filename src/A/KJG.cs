/*
 * Returns the object as BEI, or null for any other type.
 */
namespace A {
  internal static class KJG {
    public static BEI I(object I) {
      return I as BEI;
    }
  }
}
