/*
 * Returns the object as LVD, or null when it is another type.
 */
namespace A {
  internal static class MEG {
    public static LVD I(object I) {
      return I as LVD;
    }
  }
}
