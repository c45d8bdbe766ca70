/*
 * Returns BookmarkEntityRecord's RuntimeTypeHandle, obtained through typeof.
 */
namespace A {
  internal static class SAG {
    public static System.RuntimeTypeHandle I() {
      return
      typeof(ZALRELIN.Device.IOS.BookmarkEntityRecord).TypeHandle;
    }
  }
}
