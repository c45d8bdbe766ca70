/*
 * Returns the object as YJF, or null instead of throwing like LAG.
 */
namespace A {
  internal static class WAG {
    public static YJF I(object I) {
      return I as YJF;
    }
  }
}
