/*
 * Returns the object as a byte array, or null for anything else.
 */
namespace A {
  internal static class VGG {
    public static byte[] I(object I) {
      return I as byte[];
    }
  }
}
