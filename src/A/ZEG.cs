/*
 * Casts an object to FWH; objects that do not implement it throw.
 */
namespace A {
  internal static class ZEG {
    public static FWH I(object I) {
      return (FWH)I;
    }
  }
}
