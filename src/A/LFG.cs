/*
 * Compares an IntPtr with an nint, which are the same type, for equality.
 */
namespace A {
  internal static class LFG {
    public static bool I(System.IntPtr I, nint Z) {
      return I == Z;
    }
  }
}
