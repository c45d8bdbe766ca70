/*
 * Returns the runtime type handle of DXF via a typeof expression.
 */
namespace A {
  internal static class RIG {
    public static System.RuntimeTypeHandle I() {
      return typeof(DXF).TypeHandle;
    }
  }
}
