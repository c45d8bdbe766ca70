/*
 * Passes both HWF values to HWF.Z and returns its bool result.
 */
namespace A {
  internal static class NIG {
    public static bool I(HWF I, HWF Z) {
      return HWF.Z(I, Z);
    }
  }
}
