/*
 * Casts an object to BookmarkEntityRecord; a mismatch throws InvalidCastException.
 */
namespace A {
  internal static class TAG {
    public static ZALRELIN.Device.IOS.BookmarkEntityRecord I(object I) {
      return (ZALRELIN.Device.IOS.BookmarkEntityRecord)I;
    }
  }
}
