/*
 * Returns the length of a FileInfo array as nuint; null throws.
 */
namespace A {
  internal static class EFG {
    public static nuint I(System.IO.FileInfo[] I) {
      return (uint)I.Length;
    }
  }
}
