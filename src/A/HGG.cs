/*
 * Returns the object as RXH, or null when it is another type.
 */
namespace A {
  internal static class HGG {
    public static RXH I(object I) {
      return I as RXH;
    }
  }
}
