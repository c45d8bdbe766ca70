/*
 * Passes both HWF values to HWF.I and returns its bool unchanged.
 */
namespace A {
  internal static class EIG {
    public static bool I(HWF I, HWF Z) {
      return HWF.I(I, Z);
    }
  }
}
