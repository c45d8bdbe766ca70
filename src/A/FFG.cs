/*
 * Returns a DirectoryInfo array's length as nuint; null input throws.
 */
namespace A {
  internal static class FFG {
    public static nuint I(System.IO.DirectoryInfo[] I) {
      return (uint)I.Length;
    }
  }
}
