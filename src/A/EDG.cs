/*
 * Returns the object as IJL, or null when it is not one.
 */
namespace A {
  internal static class EDG {
    public static IJL I(object I) {
      return I as IJL;
    }
  }
}
