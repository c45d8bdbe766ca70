/*
 * Casts an object to JXF, throwing where DGG would return null.
 */
namespace A {
  internal static class VFG {
    public static JXF I(object I) {
      return (JXF)I;
    }
  }
}
