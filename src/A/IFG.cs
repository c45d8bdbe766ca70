/*
 * Returns the RuntimeTypeHandle of YQF, obtained through a typeof expression.
 */
namespace A {
  internal static class IFG {
    public static System.RuntimeTypeHandle I() {
      return typeof(YQF).TypeHandle;
    }
  }
}
