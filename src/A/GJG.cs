/*
 * Returns the object as FEI, or null for any other type.
 */
namespace A {
  internal static class GJG {
    public static FEI I(object I) {
      return I as FEI;
    }
  }
}
