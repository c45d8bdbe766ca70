/*
 * Returns the object as INF, or null when it has another type.
 */
namespace A {
  internal static class QCG {
    public static INF I(object I) {
      return I as INF;
    }
  }
}
