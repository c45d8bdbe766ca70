/*
 * Returns NoteEntityRecord's RuntimeTypeHandle, obtained via typeof.
 */
namespace A {
  internal static class UDG {
    public static System.RuntimeTypeHandle I() {
      return typeof(ZALRELIN.Device.IOS.NoteEntityRecord).TypeHandle;
    }
  }
}
