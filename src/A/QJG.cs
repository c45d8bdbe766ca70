/*
 * Returns the object as GYF, or null when it does not implement it.
 */
namespace A {
  internal static class QJG {
    public static GYF I(object I) {
      return I as GYF;
    }
  }
}
