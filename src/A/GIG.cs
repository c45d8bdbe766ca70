/*
 * Passes two HWF values to HWF.BB and returns the resulting HWF.
 */
namespace A {
  internal static class GIG {
    public static HWF I(HWF I, HWF Z) {
      return HWF.BB(I, Z);
    }
  }
}
