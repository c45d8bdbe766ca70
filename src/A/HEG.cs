/*
 * Returns TPF's runtime type handle, which is the same on every call.
 */
namespace A {
  internal static class HEG {
    public static System.RuntimeTypeHandle I() {
      return typeof(TPF).TypeHandle;
    }
  }
}
