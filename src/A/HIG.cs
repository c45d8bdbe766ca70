/*
 * Forwards both HWF operands to HWF.AB and returns its HWF.
 */
namespace A {
  internal static class HIG {
    public static HWF I(HWF I, HWF Z) {
      return HWF.AB(I, Z);
    }
  }
}
