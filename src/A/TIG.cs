/*
 * Returns the runtime type handle of EXF, obtained through typeof.
 */
namespace A {
  internal static class TIG {
    public static System.RuntimeTypeHandle I() {
      return typeof(EXF).TypeHandle;
    }
  }
}
