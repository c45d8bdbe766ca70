/*
 * Casts an object to NoteEntityRecord; any other runtime type throws.
 */
namespace A {
  internal static class VDG {
    public static ZALRELIN.Device.IOS.NoteEntityRecord I(object I) {
      return (ZALRELIN.Device.IOS.NoteEntityRecord)I;
    }
  }
}
