/*
 * Returns the object as HEI, or null when it is not one.
 */
namespace A {
  internal static class IJG {
    public static HEI I(object I) {
      return I as HEI;
    }
  }
}
