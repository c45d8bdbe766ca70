/*
 * Returns IPF's RuntimeTypeHandle, obtained through a typeof expression.
 */
namespace A {
  internal static class IEG {
    public static System.RuntimeTypeHandle I() {
      return typeof(IPF).TypeHandle;
    }
  }
}
