/*
 * Returns the RuntimeTypeHandle for RQF, fixed for the whole process.
 */
namespace A {
  internal static class HFG {
    public static System.RuntimeTypeHandle I() {
      return typeof(RQF).TypeHandle;
    }
  }
}
