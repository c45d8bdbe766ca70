/*
 * Casts an object to HJL; a mismatch throws InvalidCastException.
 */
namespace A {
  internal static class ZCG {
    public static HJL I(object I) {
      return (HJL)I;
    }
  }
}
